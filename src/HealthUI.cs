/*
 * Animates the heart and spawns a popup number whenever the local player's hp network variable
 * changes. It subscribes once, after PlayerManager reports the local player spawn. Each real
 * change completes any running punches, starts new scale and rotation punches, and instantiates a
 * HealthDamagePopup with the signed difference.
 */
using DG.Tweening;
using UnityEngine;
using Unity.Netcode;

public class HealthUI : MonoBehaviour
{
    [SerializeField] Transform heartTransform;
    [SerializeField] Vector3 scalePunch;
    [SerializeField] int rotationPunch;
    [SerializeField] float elasticity;
    [SerializeField] HealthDamagePopup damagePopupPrefab;
    [SerializeField] Transform damagePopupsContainer;
    [SerializeField] int vibrato = 10;
    [SerializeField] float duration = 0.2f;

    private Tween heartScalePunchTween;
    private Tween heartRotationPunchTween;
    private void Start()
    {
        PlayerManager.Instance.onLocalPlayerSpawn += OnLocalPlayerSpawn;
    }
    private void OnLocalPlayerSpawn()
    {
        PlayerNet.Instance.hp.OnValueChanged += OnHpValueChanged;
        // One-shot: after the first spawn it stops listening, so only one hp handler is added.
        PlayerManager.Instance.onLocalPlayerSpawn -= OnLocalPlayerSpawn;
    }
    private void OnHpValueChanged(short previousValue, short newValue)
    {
        if (newValue != previousValue)
        {
            PlayHeartDamageAnimation();
            // The difference is signed: going from 80 to 65 passes -15, shown as -15.
            SpawnDamageNumber(newValue - previousValue);
        }
    }

    private void PlayHeartDamageAnimation()
    {
        // Earlier punches are completed before new ones start, so rapid hits do not stack their
        // offsets.
        heartScalePunchTween.Complete();
        heartRotationPunchTween.Complete();
        heartScalePunchTween = heartTransform.DOPunchScale(scalePunch, duration, vibrato, elasticity).SetLink(heartTransform.gameObject);
        // The z angle is a random whole number from Random.Range over rotationPunch and its
        // negative.
        heartRotationPunchTween = heartTransform.DOPunchRotation(new Vector3(0f, 0f, (float)Random.Range(rotationPunch, -rotationPunch)), duration, vibrato, elasticity).SetLink(heartTransform.gameObject);
    }


    private void SpawnDamageNumber(int damageValue)
    {
        HealthDamagePopup healthDamagePopup = Instantiate(damagePopupPrefab, damagePopupsContainer);
        healthDamagePopup.Initialize(damageValue);
    }
    private void OnDestroy()
    {
        // The hp handler was added only after the spawn, so it is removed only in that case.
        if (PlayerManager.Instance.isLocalPlayerSpawned)
            PlayerNet.Instance.hp.OnValueChanged -= OnHpValueChanged;
    }
}
