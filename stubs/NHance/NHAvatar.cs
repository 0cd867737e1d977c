// Stand-in for the NHance avatar kit's NHAvatar: keeps the items it is given (fluent calls as the kit's);
// Compile, which builds the combined mesh, is the renderer's work and does nothing here.
using System.Collections.Generic;
using NHance.Assets.Scripts.Enums;
using NHance.Assets.Scripts.Items;
using UnityEngine;

namespace NHance.Assets.Scripts {
    public class NHAvatar : MonoBehaviour {
        [SerializeField] Gender gender;
        [SerializeField] List<NHItem> items = new List<NHItem>();

        public Gender Gender { get => gender; set => gender = value; }

        public NHAvatar ClearItems() {
            items.Clear();
            return this;
        }

        public NHAvatar SetItem(NHItem item) {
            if (item != null && !items.Contains(item)) items.Add(item);
            return this;
        }

        public NHAvatar SetItems(NHItem[] newItems) {
            foreach (var item in newItems) SetItem(item);
            return this;
        }

        /// <summary>Drops items that have been destroyed.</summary>
        public NHAvatar Clean() {
            items.RemoveAll(i => i == null);
            return this;
        }

        public NHAvatar Compile() => this;
    }
}
