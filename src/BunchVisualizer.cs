/*
 * Moves a mesh up and down, and optionally scales it, according to the grape and wort counts
 * combined, and fills a UI bar with the share of wort. Handlers are added in Start and removed in
 * OnDestroy. A change in wort always updates the bar but moves the mesh only when wort decreases.
 * Tweens are linked to this GameObject, so they stop when it is destroyed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

[RequireComponent(typeof(SupplySource))]
public class BunchVisualizer : MonoBehaviour
{
	[SerializeField] private float		bunchMinPos = .135f;
	[SerializeField] private float		bunchMaxPos = 1.7f;

	[SerializeField] private Transform	bunchMesh;

	[Header("Scale animation")]
	[SerializeField] private bool		needScaleAnimation;
	[SerializeField] private float		bunchMinScale;
	[SerializeField] private float		bunchMaxScale = 0.5f;

	[SerializeField] private SupplySource grapeSupplySource;
	[SerializeField] private SupplySource wortSupplySource;

	[SerializeField] private Image fillBar;
	/// <summary>
	/// Starts at zero and only its y is ever set, so each move also tweens the mesh's local x and z
	/// to 0.
	/// </summary>
	Vector3			bunchPos;

	void	Start()
	{
		grapeSupplySource.value.OnValueChanged += OnSupplyValueChanged;
		wortSupplySource.value.OnValueChanged += OnWortValueChanged;
		
		// Only the mesh is set up at start; the bar first updates on the next change in wort.
		OnSupplyValueChanged(0, grapeSupplySource.value.Value);
	}

	void	OnDestroy()
	{
		grapeSupplySource.value.OnValueChanged -= OnSupplyValueChanged;
		wortSupplySource.value.OnValueChanged -= OnWortValueChanged;
	}

	private void OnSupplyValueChanged(ushort previousValue, ushort newValue)
	{
		UpdateBunchView();
	}

	private void OnWortValueChanged(ushort previousValue, ushort newValue)
	{
		FillBar();
		if (newValue < previousValue)
			UpdateBunchView();
	}

	private void UpdateBunchView()
	{
		// The sum is capped at 10; grape 8 plus wort 5 gives 10, and with a maxValue of 10 the
		// mesh goes to bunchMaxPos.
		int totalCount = Math.Clamp(grapeSupplySource.value.Value + wortSupplySource.value.Value, 0 , 10);
		bunchPos.y = Mathf.Lerp(bunchMinPos, bunchMaxPos, totalCount * 1f / grapeSupplySource.maxValue);
		bunchMesh.DOLocalMove(bunchPos, .3f).SetLink(gameObject);

		if (needScaleAnimation)
		{
			float	newScale = Mathf.Lerp(bunchMinScale, bunchMaxScale, totalCount * 1f / grapeSupplySource.maxValue);
			bunchMesh.DOScale(newScale, .3f).SetEase(Ease.OutBack).SetLink(gameObject);
		}
	}

	private void FillBar()
	{
		// Fraction of the wort capacity; 3 out of a maxValue of 6 fills the bar to 0.5.
		float amount = wortSupplySource.value.Value * 1f / wortSupplySource.maxValue;
		fillBar.DOFillAmount(amount, .3f).SetLink(gameObject);
	}
}
