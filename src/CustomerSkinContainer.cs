/*
 * Holds one skin's head rig, look target and prop container for CustomerAnimations, and caches the
 * Animator and NetworkAnimator from the same object in Awake.
 */
using UnityEngine.Animations.Rigging;
using Unity.Netcode.Components;
using UnityEngine;

public class CustomerSkinContainer : MonoBehaviour
{
    public Rig headRig;
    public Transform lookAtTarget;
    public Transform inHandItemsContainer;

	[HideInInspector] public Animator customerAnimator;
	[HideInInspector] public NetworkAnimator networkAnimator;

	private void Awake()
	{
		customerAnimator = GetComponent<Animator>();
		networkAnimator = GetComponent<NetworkAnimator>();
	}
}
