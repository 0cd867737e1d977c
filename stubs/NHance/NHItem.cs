// Stand-in for the NHance avatar kit's item asset (NHance.Assets.Scripts.Items.NHItem): a wearable piece
// an avatar is built from; its meshes are the renderer's and are not kept here.
using NHance.Assets.Scripts.Interfaces;
using UnityEngine;

namespace NHance.Assets.Scripts.Items {
    public class NHItem : ScriptableObject, INHItem { }
}

namespace NHance.Assets.Scripts.Interfaces {
    /// <summary>What an avatar can wear.</summary>
    public interface INHItem { }
}
