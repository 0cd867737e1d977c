/*
 * Moves bunchMesh vertically, and optionally rescales it, in proportion to a SupplySource's value
 * out of its maxValue. Each change is tweened over 0.3 seconds with DOTween. The subscription is
 * made in Start and removed in OnDestroy.
 */
using DG.Tweening;
using UnityEngine;

public class BunchVisualizerBase : MonoBehaviour
{
    [SerializeField] private Transform bunchMesh;
    [SerializeField] private float bunchMinPos;
    [SerializeField] private float bunchMaxPos = 1;
    [SerializeField] private Vector3 bunchMinScale = Vector3.zero;
    [SerializeField] private Vector3 bunchMaxScale = Vector3.one;
    [SerializeField] private SupplySource supplySource;

    [Header("Scale animation")]
    [SerializeField] private bool needScaleAnimation;

    private void Start()
    {
        supplySource.value.OnValueChanged += OnSupplyValueChanged;

        // The current value is applied at once, so the mesh matches before any change event
        // arrives.
        OnSupplyValueChanged(0, supplySource.value.Value);
    }

    private void OnSupplyValueChanged(ushort previousValue, ushort newValue)
    {
        UpdateBunchView(newValue);
    }

    protected virtual void UpdateBunchView(ushort newValue)
    {
        Vector3 bunchPos = Vector3.zero;
        // Multiplying by 1f forces float division: 30 of 100 gives t = 0.3, so y = min + 0.3 ×
        // (max − min). Lerp clamps t, so values above maxValue stay at bunchMaxPos. X and Z stay
        // at zero.
        bunchPos.y = Mathf.Lerp(bunchMinPos, bunchMaxPos, newValue * 1f / supplySource.maxValue);
        bunchMesh.DOLocalMove(bunchPos, 0.3f).SetLink(gameObject);

        if (needScaleAnimation)
        {
            var scale = Vector3.Lerp(bunchMinScale, bunchMaxScale, newValue * 1f / supplySource.maxValue);
            bunchMesh.DOScale(scale, 0.3f).SetEase(Ease.OutBack).SetLink(gameObject);
        }
    }

    private void OnDestroy()
    {
        supplySource.value.OnValueChanged -= OnSupplyValueChanged;
    }
}
