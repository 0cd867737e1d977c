using System.Collections.Generic;
using UnityEngine;

public class InteractiveTriggerArea : MonoBehaviour
{
	public uint id;

	[SerializeField] private LayerMask _interactiveLM;
	[SerializeField] private List<InteractiveObject.Type> _ioTypeFilter;

	private void Awake()
	{
		// This stores a layer index into a LayerMask field and overwrites the inspector value, so
		// the test below compares index bits.
		_interactiveLM = LayerMask.NameToLayer("Interactive");

	}

	private void OnTriggerEnter(Collider other)
	{
		InteractiveObject io;
		if ((other.gameObject.layer & _interactiveLM) > 0 && other.TryGetComponent<InteractiveObject>(out io))
		{
			// An empty filter lets every type through.
			if (_ioTypeFilter.Count > 0)
			{
				if (!_ioTypeFilter.Contains(io.type))
				{
					return;
				}
			}

			// The object's network id is sent narrowed to int.
			Game.Instance.InvokeGameEvent(GameEvent.InteractiveTriggerArea, id, (int)io.id.Value);
		}
	}
}
