/*
 * Shows a reward amount as "+N$" and then removes itself. Start launches a coroutine that waits
 * destroyTime seconds, tweens the scale to zero and destroys the object.
 */
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;

public class RewardPopup : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI rewardText;
    /// <summary>
    /// Whole seconds before the shrink begins. The 0.3 s scale tween adds to this before the object
    /// is destroyed.
    /// </summary>
    [SerializeField] private int destroyTime = 3;
 
    public void Initialize(ulong reward) {
        rewardText.text = $"+{reward}$";
    }
 
    private void Start()
    {
        StartCoroutine(DestroyAfterDelay());
    }
 
    private IEnumerator DestroyAfterDelay() {
        // wait for the specified time
        yield return new WaitForSeconds(destroyTime);
        // scale down to zero and destroy this gameobject
        transform.DOScale(0, 0.3f).SetEase(Ease.InBack).SetLink(gameObject).OnComplete(() => Destroy(gameObject));
    }
}
