/*
 * An inventory item instance holds its item-data id, stack amount, charge, durability, repair
 * count, ordering and container id. It is sent over Netcode as a fixed sequence of fields.
 */
using System;

[Serializable]
public struct Item : Unity.Netcode.INetworkSerializable, IEquatable<Item>
{
    public uint id;
    public ushort dataId;
    public ushort amount;
    public ushort charge;
    public ushort durability;
    public ushort repairCount;
    public ushort order;
    public ushort contId;

    /// <summary>
    /// Upper-body pose for the held item, the animator's TorsoState value.
    /// </summary>
    public enum AnimState
    {
        /// <summary>
        /// Later members count up from here, so Hoe is 1 and FishingRod is 4.
        /// </summary>
        Idle = 0,
        Hoe,
        Axe,
        Torch,
        FishingRod
    }
    
    public Item(ItemData data)
    {
        // A new item has id 0, full stack, charge and durability from its data, and zero repairs,
        // order and container.
        id = 0;
        dataId = data.id;
        
        amount = (ushort)data.maxStack;
        charge = (ushort)data.maxCharge;
        durability = (ushort)data.durability;
        repairCount = 0;
        order = 0;
        contId = 0;
    }

    public void NetworkSerialize<T>(Unity.Netcode.BufferSerializer<T> serializer) where T : Unity.Netcode.IReaderWriter
    {
        // The read and write branches handle the same eight fields in the same order. A uint and
        // seven ushorts make 18 bytes per item. Adding a field means changing both branches.
        if (serializer.IsReader)
        {
            var reader = serializer.GetFastBufferReader();
            // ReadValueSafe checks that enough bytes remain in the buffer before each read.
            reader.ReadValueSafe(out id);
            reader.ReadValueSafe(out dataId);
            reader.ReadValueSafe(out amount);
            reader.ReadValueSafe(out charge);
            reader.ReadValueSafe(out durability);
            reader.ReadValueSafe(out repairCount);
            reader.ReadValueSafe(out order);
            reader.ReadValueSafe(out contId);
        }
        else
        {
            var writer = serializer.GetFastBufferWriter();
            writer.WriteValueSafe(id);
            writer.WriteValueSafe(dataId);
            writer.WriteValueSafe(amount);
            writer.WriteValueSafe(charge);
            writer.WriteValueSafe(durability);
            writer.WriteValueSafe(repairCount);
            writer.WriteValueSafe(order);
            writer.WriteValueSafe(contId);
        }
    }

    public bool Equals(Item other)
    {
        // Two items are equal only if all eight fields match, including order and contId.
        return id == other.id && dataId == other.dataId && amount == other.amount && charge == other.charge
               && durability == other.durability && repairCount == other.repairCount && order == other.order
               && contId == other.contId;
    }

    public override string ToString()
    {
        return $"Item(id={id}, itemDataId={dataId}, amount={amount}, charge={charge}, durability={durability}, repairCount={repairCount}, order={order}, contId={contId})";
    }
}
