/*
 * Shows reward popups on clients: the server-called ClientRpc spawns a RewardPopup under the
 * container, sets its amount and scales it from zero with an overshoot ease.
 */
using Unity.Netcode;
using UnityEngine;
using DG.Tweening;
using UnityEngine.Serialization;

public class PopupsManager : NetworkBehaviour
{
	public static PopupsManager Instance;

	[SerializeField]
	RewardPopup rewardPopupPrefab;

	[SerializeField]
	Transform rewardPopupsContainer;

	void Awake()
	{
		Instance = this;
	}

	[ClientRpc]
	public void ShowRewardPopupClientRpc(ulong rewardValue)
	{
		RewardPopup rewardPopup = Instantiate(rewardPopupPrefab, rewardPopupsContainer);
		rewardPopup.Initialize(rewardValue);
		rewardPopup.transform.DOScale(1, 0.3f).From(0f).SetLink(rewardPopup.gameObject).SetEase(Ease.OutBack);
	}
}
