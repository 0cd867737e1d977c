/*
 * Wraps a supply source as a paddock feeder that reports fills by type, allows breeding while
 * stocked and loses a fixed amount per populate.
 */
using Unity.Netcode;
using UnityEngine;

public class Feeder : NetworkBehaviour {

    public SupplySource supplySource;

    public Type type;

    [SerializeField] private int decreasePerPopulate = 2;
    
    public enum Type : byte { Undefined, Food, Water }
    

    private void Awake() {
        this.supplySource.onSupplyAdd += OnSupplyAdd;
    }

    private void OnSupplyAdd(ushort v) {
        Game.Instance.InvokeGameEvent(GameEvent.PaddockFeederFill, (byte)type, v);
    }

    public void DecreaseFoodAmount() {
        // Clamping the int result keeps the ushort from wrapping: a value of 1 minus 2 gives -1,
        // which is stored as 0.
        this.supplySource.value.Value =
            (ushort)Mathf.Clamp(this.supplySource.value.Value - this.decreasePerPopulate, 0, this.supplySource.maxValue);
    }

    public bool IsCanBreed() {
        return this.supplySource.value.Value > 0;
    }
}
