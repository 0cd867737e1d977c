using System.Collections.Generic;
using UnityEngine;

public class InteractiveTriggerArea : MonoBehaviour
{
	public uint id;

	[SerializeField] private LayerMask _interactiveLM;
	[SerializeField] private List<InteractiveObject.Type> _ioTypeFilter;

	private void Awake()
	{
		// This stores the Interactive layer's bit mask and overwrites the inspector value, so
		// the test below checks the object's layer bit against it.
		_interactiveLM = LayerMask.GetMask("Interactive");

	}

	private void OnTriggerEnter(Collider other)
	{
		InteractiveObject io;
		if (((1 << other.gameObject.layer) & _interactiveLM) != 0 && other.TryGetComponent<InteractiveObject>(out io))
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
