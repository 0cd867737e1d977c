/*
 * Models a repairable breakage switched by the synced isActive flag. On every peer, a change to
 * the flag shows or hides the breakage object and resets the repair progress. Hammer use through
 * Interactive adds to a repairProgress kept on this peer only, which drains each frame while the
 * breakage is active. Once it reaches 1, a server RPC clears isActive and invokes onFix.
 */
using System;
using UnityEngine;
using Unity.Netcode;

public class BreakPoint : NetworkBehaviour
{
	[SerializeField] 		private  float			repairProgressIncPerHit = .2f;
	[SerializeField]		private  float			repairProgressDecPerSecond = .2f;

	[SerializeField]		private  GameObject		_breakageGO;

	[SerializeField] private Interactive _interactive;
	[NonSerialized]
	public NetworkVariable<bool> isActive = new NetworkVariable<bool>();
	
	public	 Action			onFix;
	/// <summary>
	/// Kept on each peer and never synced; Hit and Update keep it between 0 and 1.
	/// </summary>
	public	 float			repairProgress;

	private void Awake()
	{
		_interactive.onInteractTool += OnInteractTool;
	}

	public override void OnNetworkSpawn()
	{
		base.OnNetworkSpawn();
		
		isActive.OnValueChanged += OnActiveChanged;
		OnActiveChanged(false, isActive.Value);
	}

	public override void  OnNetworkDespawn()
	{
		base.OnNetworkDespawn();
		
		_interactive.onInteractTool -= OnInteractTool;
		isActive.OnValueChanged -= OnActiveChanged;
	}

	private void Update()
	{
		// Progress drains at repairProgressDecPerSecond; at 0.2 per second, a progress of 0.4
		// empties in 2 seconds unless the object is hit again.
		if (isActive.Value && repairProgress > 0)
		{
			repairProgress -= repairProgressDecPerSecond * Time.deltaTime;
			if (repairProgress < 0)
				repairProgress = 0;
		}
	}

	public void		SetActive(bool v)
	{
		isActive.Value = v;
	}

	private void	OnActiveChanged(bool previousValue, bool newValue)
	{
		_breakageGO.SetActive(newValue);
		// The progress resets on every change, in either direction.
		repairProgress = 0;
	}

	private void	OnInteractTool(ushort toolDataId)
	{
		if (toolDataId == (ushort)ToolsEnum.Hammer)
			Hit();
	}

	private void	Hit()
	{
		// At 0.2 per hit and with no decay in between, about five hits reach 1.
		repairProgress += repairProgressIncPerHit;
		SoundManager.Instance.Play(SoundEvent.RepairHammerHit, this.transform.position);
		SoundManager.Instance.PlayServerRpc(SoundEvent.RepairHammerHit, this.transform.position, true);
		if (repairProgress >= 1)
		{
			repairProgress = 1;
			// RequireOwnership = false lets any client that completes the repair send the fix.
			FixServerRpc();
		}
	}

	[ServerRpc(RequireOwnership = false)]
	private void FixServerRpc()
	{
		isActive.Value = false;
		onFix?.Invoke();
	}
}
