/*
 * Runs a networked dishwasher that turns one dirty mug or plate plus one unit of water into one
 * clean item, one item at a time. Only the server decides when to wash: each change to the water,
 * dirty or clean counts calls CheckStartWorking, which sets the synced _animState and may start
 * the WashDish coroutine. WashDish waits _timeToWash seconds, moves the counts, then calls
 * CheckStartWorking again, so washing repeats until nothing can be washed. Every peer turns the
 * counts and _animState into visuals: a water-level tween, clean dishes appearing, and an
 * animator, helper objects and a looping FMOD sound.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using Unity.Netcode;

public class AutoDishwasher : NetworkBehaviour
{
	private bool	_debugLog;
	/// <summary>
	/// Set at the end of OnNetworkSpawn so that OnNetworkDespawn only removes handlers that were
	/// actually added.
	/// </summary>
	private bool	_initialized;

	[SerializeField] private SupplySource _ssWater;

	[SerializeField] private SupplySource _ssDirtyMugs;
	[SerializeField] private SupplySource _ssDirtyPlates;

	[SerializeField] private SupplySource _ssCleanMugs;
	[SerializeField] private SupplySource _ssCleanPlates;

	[SerializeField] private GameObject		_cleanMugsRoot;
	[SerializeField] private GameObject		_cleanPlatesRoot;

	[SerializeField] private GameObject[]	_cleanMugs;
	[SerializeField] private GameObject[]	_cleanPlates;

	[SerializeField] private ItemData _waterBucketItemData;
	[SerializeField] private ItemData _dirtyMugItemData;
	[SerializeField] private ItemData _dirtyPlateItemData;
	[SerializeField] private ItemData _cleanMugItemData;
	[SerializeField] private ItemData _cleanPlateItemData;

	[SerializeField] private float		_waterMinPos = -0.5f;
	[SerializeField] private float		_waterMaxPos;
	[SerializeField] private Transform	_waterGO;
	/// <summary>
	/// Captured from the water mesh in Awake; later only its y is rewritten, so x and z keep their
	/// starting values.
	/// </summary>
	private Vector3						_waterPos;

	[SerializeField] private float _timeToWash = 3f;
	[SerializeField] private Transform	_dishOutPos;

	[SerializeField] private Animator	   deviceAnimator;
	/// <summary>
	/// Server-side guard: while true, CheckStartWorking returns at once, so only one WashDish
	/// coroutine runs at a time.
	/// </summary>
	private bool							_isWashing;
	/// <summary>
	/// Written only in CheckStartWorking, which acts only on the server; every peer applies the new
	/// value through OnAnimStateChanged.
	/// </summary>
	private NetworkVariable<int>			_animState = new NetworkVariable<int> (); // 0-idle, 1-washing, 2-out of water

	[SerializeField] private List<Transform>	workAnimationItems;

	[SerializeField] private EventReference _workLoopEventReference;
	
	/// <summary>
	/// Makes sure at most one loop instance is created; the handle is kept after release() so it
	/// can still be stopped later.
	/// </summary>
	private bool					 _isWorkLoopPlaying;
	private EventInstance			 _workLoopEventInstance;

	private void Awake()
	{
		_debugLog = DebugLog.Instance.dishwasher;
		// Read before any tween has moved the mesh.
		_waterPos = _waterGO.localPosition;
	}

	public override void OnNetworkSpawn()
	{
		base.OnNetworkSpawn();

		_ssWater.value.OnValueChanged += OnWaterValueChanged;
		// Each handler is replayed with a previous value of 0 so the visuals match the synced
		// values at spawn; for water, any nonzero value also counts as an increase, so the fill
		// sound plays.
		OnWaterValueChanged(0, _ssWater.value.Value);

		_ssCleanMugs.value.OnValueChanged += OnCleanMugsValueChanged;
		OnCleanMugsValueChanged(0, _ssCleanMugs.value.Value);

		_ssCleanPlates.value.OnValueChanged += OnCleanPlatesValueChanged;
		OnCleanPlatesValueChanged(0, _ssCleanPlates.value.Value);

		_animState.OnValueChanged += OnAnimStateChanged;
		OnAnimStateChanged(0, _animState.Value);

		// Dirty counts only matter to the server's start check, so clients do not subscribe to
		// them.
		if (IsServer)
		{
			_ssDirtyMugs.value.OnValueChanged	+= OnDirtyMugsValueChanged;
			_ssDirtyPlates.value.OnValueChanged += OnDirtyPlatesValueChanged;

			OnDirtyMugsValueChanged(0, _ssDirtyMugs.value.Value);
			OnDirtyPlatesValueChanged(0, _ssDirtyPlates.value.Value);
		}

		_initialized = true;
	}

	public override void OnNetworkDespawn()
	{
		base.OnNetworkDespawn();

		if (_initialized)
		{
			_ssWater.value.OnValueChanged -= OnWaterValueChanged;
			_ssCleanMugs.value.OnValueChanged -= OnCleanMugsValueChanged;
			_ssCleanPlates.value.OnValueChanged -= OnCleanPlatesValueChanged;
			_animState.OnValueChanged -= OnAnimStateChanged;

			if (IsServer)
				{
					_ssDirtyMugs.value.OnValueChanged -= OnDirtyMugsValueChanged;
					_ssDirtyPlates.value.OnValueChanged	 -= OnDirtyPlatesValueChanged;
				}
		}
	}

	private void OnWaterValueChanged(ushort previousValue, ushort newValue)
	{
		if (IsServer)
			CheckStartWorking();

		if (newValue > previousValue)
			SoundManager.Instance.Play(SoundEvent.DishwasherFill, transform.position);
		
		// Mathf.Lerp clamps t to 0..1; with min -0.5, max 0 and a maxValue of 10, a value of 5
		// gives t 0.5 and y -0.25.
		_waterPos.y = Mathf.Lerp(_waterMinPos, _waterMaxPos, newValue * 1f / _ssWater.maxValue);
		// SetLink kills the tween if this GameObject is destroyed while it is running.
		_waterGO.DOLocalMove(_waterPos, .3f).SetLink(gameObject);

		// Raised once per increase, always with 1, however much the value rose.
		if (IsServer && newValue > previousValue)
			Game.Instance.InvokeGameEvent(GameEvent.DishwasherFill, 1);
	}

	private void OnDirtyMugsValueChanged(ushort previousvalue, ushort newvalue)
	{
		if (IsServer)
			CheckStartWorking();
	}

	private void OnDirtyPlatesValueChanged(ushort previousvalue, ushort newvalue)
	{
		if (IsServer)
			CheckStartWorking();
	}

	private void OnCleanMugsValueChanged(ushort previousvalue, ushort newvalue)
	{
		for (int i = 0; i < _cleanMugs.Length; i++)
		{
			// Item i is shown when its index is below the count; with a count of 2, items 0 and 1
			// are shown, and counts above the array length show every item.
			bool newState = i < _ssCleanMugs.value.Value;
			if (newState && !_cleanMugs[i].activeSelf)
				_cleanMugs[i].transform.DOScale(1f, .3f).From(0f).SetEase(Ease.OutBack);
			_cleanMugs[i].SetActive(newState);
		}

		// The root is hidden whenever the count is 0.
		_cleanMugsRoot.SetActive(newvalue > 0);

		if (IsServer)
			CheckStartWorking();
	}

	private void OnCleanPlatesValueChanged(ushort previousvalue, ushort newvalue)
	{
		for (int i = 0; i < _cleanPlates.Length; i++)
		{
			bool newState = i < _ssCleanPlates.value.Value;
			
			if (newState && !_cleanPlates[i].activeSelf)
				_cleanPlates[i].transform.DOScale(1f, .3f).From(0f).SetEase(Ease.OutBack);
			
			_cleanPlates[i].SetActive(newState);
		}
	
		_cleanPlatesRoot.SetActive(newvalue > 0);

		if (IsServer)
			CheckStartWorking();
	}

	/// <summary>
	/// Picks the state: water and a feasible dish gives 1 and starts washing, water alone gives 0,
	/// no water but dirty dishes gives 2, and nothing gives 0. A dish is feasible when its dirty
	/// count is above 0 and its clean stack is below maxValue.
	/// </summary>
	private void CheckStartWorking()
	{
		// While a wash is running, _animState stays at 1 because this check returns here.
		if (_isWashing || !IsServer)
			return;

		bool haveDirtyMugs  = _ssDirtyMugs.value.Value   > 0;
		bool haveDirtyPlate = _ssDirtyPlates.value.Value > 0;
		bool haveFeasibleMugs = haveDirtyMugs && _ssCleanMugs.value.Value < _ssCleanMugs.maxValue;
		bool haveFeasiblePlates = haveDirtyPlate && _ssCleanPlates.value.Value < _ssCleanPlates.maxValue;

		if (_ssWater.value.Value > 0 && (haveFeasibleMugs || haveFeasiblePlates))
		{
			_animState.Value = 1;
			StartCoroutine(WashDish());
		}
		else if (_ssWater.value.Value > 0)
		{
			_animState.Value = 0;
		}
		else if (haveDirtyMugs || haveDirtyPlate)
		{
			_animState.Value = 2;
		}
		else
		{
			_animState.Value = 0;
		}
	}

	private IEnumerator WashDish()
	{
		_isWashing = true;

		// Counts may change during the wait, so every condition is checked again afterwards.
		yield return new WaitForSeconds(_timeToWash);

		// Mugs are washed when there are more dirty mugs than dirty plates, or when no clean plate
		// fits; on a tie plates go first.
		if (_ssDirtyMugs.value.Value > 0 && _ssCleanMugs.value.Value < _ssCleanMugs.maxValue && (_ssDirtyMugs.value.Value > _ssDirtyPlates.value.Value || _ssCleanPlates.value.Value >= _ssCleanPlates.maxValue))
		{
			// The clean count rises only when both removals return true.
			if (_ssDirtyMugs.RemoveAmount(1))
				if (_ssWater.RemoveAmount(1))
					_ssCleanMugs.value.Value++;
		}
		else if (_ssDirtyPlates.value.Value > 0 && _ssCleanPlates.value.Value < _ssCleanPlates.maxValue)
		{
			if (_ssDirtyPlates.RemoveAmount(1))
				if (_ssWater.RemoveAmount(1))
					_ssCleanPlates.value.Value++;
		}

		// The flag is cleared before the new check; otherwise CheckStartWorking would return at
		// once and washing would stop after this item.
		_isWashing = false;
		CheckStartWorking();
	}

	private void OnAnimStateChanged(int previousvalue, int newvalue)
	{
		// Values other than 0, 1 or 2 leave the visuals unchanged.
		switch (newvalue)
		{
			case 0:
				DisableWorkAnimationOnEmpty();
				break;

			case 1:
				EnableWorkAnimation();
				break;

			case 2:
				DisableWorkAnimationNotEnoughWater();
				break;
		}
	}

	private void EnableWorkAnimation()
	{
		if (deviceAnimator != null)
			deviceAnimator.SetInteger("State", 1);

		foreach (var anim in workAnimationItems)
			anim.gameObject.SetActive(true);

		if (_isWorkLoopPlaying == false)
		{
			// Attaching the instance makes the 3D sound follow this transform; after release(),
			// FMOD frees the instance once it stops.
			_workLoopEventInstance = RuntimeManager.CreateInstance(_workLoopEventReference);
			RuntimeManager.AttachInstanceToGameObject(_workLoopEventInstance, transform);
			_workLoopEventInstance.start();
			_workLoopEventInstance.release();
			_isWorkLoopPlaying = true;
		}
	}

	private void DisableWorkAnimationNotEnoughWater()
	{
		if (deviceAnimator != null)
			deviceAnimator.SetInteger("State", 2);

		foreach (var anim in workAnimationItems)
			anim.gameObject.SetActive(false);

		if (_isWorkLoopPlaying == true)
		{
			// IMMEDIATE cuts the sound without a fade-out.
			_workLoopEventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
			_isWorkLoopPlaying = false;
		}
	}

	/// <summary>
	/// Does the same as the out-of-water case, except that the animator State is 0.
	/// </summary>
	private void DisableWorkAnimationOnEmpty()
	{
		if (deviceAnimator != null)
			deviceAnimator.SetInteger("State", 0);

		foreach (var anim in workAnimationItems)
			anim.gameObject.SetActive(false);

		if (_isWorkLoopPlaying == true)
		{
			_workLoopEventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
			_isWorkLoopPlaying = false;
		}
	}
}
