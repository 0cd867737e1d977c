/*
 * Tags a creature with its paddock animal kind. On its death, it removes the creature's
 * collectible record on the server and turns off its use-down interaction.
 */
using System;
using Unity.Netcode;
using UnityEngine;

public class PaddockAnimal : MonoBehaviour
{

    [field: SerializeField] public Type AnimalType { get; private set; }

    private Vulnerable _vulnerable;
    private Interactive _interactive;
    private CollectibleNet _collectible;

    private void Awake()
    {
        _collectible = GetComponent<CollectibleNet>();
        _interactive = GetComponent<Interactive>();
        _vulnerable = GetComponent<Vulnerable>();
        _vulnerable.onDeath += OnDeath;
    }

    private void OnDeath(Vulnerable vulnerable)
    {
        if (NetworkManager.Singleton.IsServer)
        {
            CollectibleManager.Instance.RemoveCollectible(_collectible.id.Value);
        }

        _interactive.SetInteractParams(Interactive.Event.UseDown, false);

        // Unsubscribing from the dying Vulnerable means this handler runs only once for the
        // subscription made in Awake.
        vulnerable.onDeath -= OnDeath;
    }

    public enum Type : byte
    {
        Chicken = 1,
        Pig = 2
    }
}
