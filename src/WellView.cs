/*
 * Animates a well's handle and plays bucket sounds in response to hold-use events from the
 * Interactive component on the same object.
 */
using DG.Tweening;
using UnityEngine;

public class WellView : MonoBehaviour
{
	[SerializeField]
	private Transform handlemModel;
	private Interactive interactive;

	private Tween rotateTween;

	private FMOD.Studio.EventInstance _eventInstance;
	private bool _hasEventInstance;

	private void Awake()
	{
		interactive = GetComponent<Interactive>();
		interactive.onInteract += Interact;
	}

	public void Interact(Interactive.Event e, ushort itemDataId, uint itemId)
    {
		if(e == Interactive.Event.UseHoldBegin)
        {
			// The handle spins a relative 360 degrees per second at linear speed, and SetLink ties
			// the tween's lifetime to this gameObject.
			rotateTween = handlemModel.DOLocalRotate(new Vector3(0, 0, 360), 1f, RotateMode.FastBeyond360).SetRelative().SetEase(Ease.Linear).SetLoops(-2, LoopType.Restart).SetLink(gameObject);

			_hasEventInstance = SoundManager.Instance.Play(SoundEvent.BucketFilling, transform.position, out _eventInstance);
		}

		if (e == Interactive.Event.UseHoldCancel)
		{
			rotateTween.Kill();
			// The sound is stopped only if Play reported a started instance, and clearing the flag
			// prevents stopping it twice.
			if (_hasEventInstance) { _eventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE); _hasEventInstance = false; }
		}

		if (e == Interactive.Event.UseHold)
		{
			// Each UseHold event plays a separate one-shot fill sound at the well.
			SoundManager.Instance.Play(SoundEvent.BucketFill, transform.position);
		}
	}
}
