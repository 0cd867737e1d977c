/*
 * Drives a jukebox's animator and vinyl objects from networked data: the jukebox's current track
 * id and the open-track list in JukeboxManager. On spawn it shows vinyls and applies the current
 * track before subscribing, and despawn removes both subscriptions. A track id of zero means
 * stopped and sets animator State 0. Any other id picks a random vinyl material and sets State 1.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public partial class JukeboxView : NetworkBehaviour
{
	[SerializeField]
	private Jukebox jukebox;
	[SerializeField]
	private Animator animator;
	[SerializeField] 
	private MeshRenderer vinylRenderer;
	[SerializeField]
	private List<GameObject> vinyls = new List<GameObject>();
	[SerializeField] 
	private List<Material> vinylMaterials = new List<Material>(); 

	public override void OnNetworkSpawn()
	{
		base.OnNetworkSpawn();
		UpdateVinylsOnLoad();
		OnCurrentTracksChanged(jukebox.currentTrackId.Value, jukebox.currentTrackId.Value);
		JukeboxManager.Instance.openTracks.OnListChanged += OnOpenTracksChanged;
		jukebox.currentTrackId.OnValueChanged += OnCurrentTracksChanged;
	}

	public override void OnNetworkDespawn()
	{
		base.OnNetworkDespawn();
		JukeboxManager.Instance.openTracks.OnListChanged -= OnOpenTracksChanged;
		jukebox.currentTrackId.OnValueChanged -= OnCurrentTracksChanged;
	}
	
	private void OnCurrentTracksChanged(byte prevValue, byte newValue)
	{
		if (newValue == 0)
		{
			OnTrackStopPlaying();
			return;
		}
		OnTrackStartPlaying();
	}

	public void OnTrackStartPlaying()
	{
		// The integer Random.Range excludes its upper bound, so the index falls within 0 to
		// Count-1.
		vinylRenderer.material = vinylMaterials[Random.Range(0, vinylMaterials.Count)];
		animator.SetInteger("State", 1);
	}

	public void OnTrackStopPlaying()
	{
		animator.SetInteger("State", 0);
	}

	/// <summary>
	/// Any list change, whatever its kind, recomputes the vinyls from the whole list.
	/// </summary>
	private void OnOpenTracksChanged(NetworkListEvent<byte> changeEvent)
	{
		UpdateVinylsOnLoad();
	}

	private void UpdateVinylsOnLoad()
	{
		// The count is capped by both lists: 5 open tracks with 3 vinyls activates 3. This method
		// only turns vinyls on.
		var count = Mathf.Min(JukeboxManager.Instance.openTracks.Count, vinyls.Count);
		for (int i = 0; i < count; i++)
		{
			vinyls[i].SetActive(true);
		}
	}
}
