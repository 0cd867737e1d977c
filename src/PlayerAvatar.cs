/*
 * Builds an avatar's look from itemIds, one byte per ItemType slot, where a nonzero entry is a
 * 1-based index into that slot's list in nhItems and 0 leaves the slot empty. Upd clears the
 * NHAvatar, forces the mirrored and always-empty slots, sets the chosen items, compiles, then
 * caches the skinned mesh renderers left enabled so SetVisible can toggle them. OnEnable copies
 * saved settings when the avatar's gender matches the saved body, then builds at once in the main
 * menu or at frame end otherwise. SetSkin and GenRandom feed new choices through the same path,
 * and OnDisable restores the defaults.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerAvatar : MonoBehaviour
{
    public NHance.Assets.Scripts.NHAvatar avatar;

    [System.Serializable]
    public class NHItemArr
    {
        public NHance.Assets.Scripts.Items.NHItem[] nhItemArr;
    }
    public NHItemArr[] nhItems;

    public NHance.Assets.Scripts.Items.NHItem underwear;

    public enum ItemType : byte
    {
        Skin = 0,

        HeadS,
        HeadAdditionalS,
        EyesS,

        BodyAdditionalS,

        UnderwearS,
        ChestS,
        GlovesS,
        PantsS,
        BrowsS,

        HairI,
        BeardI,
        BrowsI,
        HelmetI,
        ShouldersI,
        ChestI,
        CapeI,
        GlovesI,
        BeltI,
        PantsI,
        BootsI,
    }

    /// <summary>
    /// Indexed by ItemType, so it must keep 21 entries, one per slot from Skin (0) to BootsI (20).
    /// </summary>
    public byte[] itemIds = new byte[]
    {
        0, 0, 0, 0, 0, // Skin, Head, Head Additional, Eyes, Body Additional
        2, // Underwear
        1, // Chest
        0, // Gloves
        1, // Pants
        0, // Brows
        1, // Hair
        1, // Beard
        0, // Brows
        0, 0, 1, 0, 0, 1, 1, 1 // Armor
    };

    public bool isVisible = true;
    private SkinnedMeshRenderer[] _smr;
    private bool _isSkinSet = false;

    [InspectorButton("Button")]
    public bool apply;
    void Button()
    {
        Upd();
    }

    void OnEnable()
    {
        // The saved 21 slot choices apply only when the saved body matches this avatar: body 0 for
        // the default Gender value, body 1 for HumanFemale.
        if (avatar.Gender == default(NHance.Assets.Scripts.Enums.Gender) && AppSettingsManager.Instance.appSettings.avatar.body == 0)
            System.Array.Copy(AppSettingsManager.Instance.appSettings.avatar.itemIds, itemIds, 21);
        if (avatar.Gender == NHance.Assets.Scripts.Enums.Gender.HumanFemale && AppSettingsManager.Instance.appSettings.avatar.body == 1)
            System.Array.Copy(AppSettingsManager.Instance.appSettings.avatar.itemIds, itemIds, 21);

        if (Master.Instance.state == Master.State.MainMenu)
            Upd();
        else
        {
            if (gameObject.activeInHierarchy)
                StartCoroutine(UpdC());
        }
    }

    void OnDisable()
    {
        // Reset itemIds
        itemIds = new byte[]
        {
            0, 0, 0, 0, 0, // Skin, Head, Head Additional, Eyes, Body Additional
            2, // Underwear
            1, // Chest
            0, // Gloves
            1, // Pants
            0, // Brows
            1, // Hair
            1, // Beard
            0, // Brows
            0, 0, 1, 0, 0, 1, 1, 1 // Armor
        };
    }

    public void Upd()
    {
        avatar.ClearItems();

        // Enable all skinned mesh renderers
        List<SkinnedMeshRenderer> smrList = new List<SkinnedMeshRenderer>(GetComponentsInChildren<SkinnedMeshRenderer>());
        foreach (var smr in smrList)
            smr.enabled = true;

        // Mirror shared slots
        itemIds[1] = itemIds[0];
        // ChestI and PantsI copy ChestS and PantsS, and the head copies the skin choice, so each
        // pair always shows one selection.
        itemIds[15] = itemIds[6];
        itemIds[19] = itemIds[8];

        // No gloves or cape
        itemIds[17] = itemIds[16] = itemIds[7] = 0;

        // skip underwear if chest and/or pants
        if (itemIds[8] == 0 || itemIds[6] == 0)
            avatar.SetItem(underwear);

        // Set & Compile && copy NHEnabled SMRs
        for (int i = 0; i < itemIds.Length; i++)
        {
            if (i == 5) continue; // Underwear is not used ¯\_(ツ)_/¯
            // Values outside 1..list length are skipped; with two items in a slot, 3 sets nothing.
            // nhItems needs an entry for every slot index.
            if (itemIds[i] > 0 && itemIds[i] <= nhItems[i].nhItemArr.Length)
                avatar.SetItem(nhItems[i].nhItemArr[itemIds[i] - 1]);
        }

        avatar
            .Clean()
            .Compile();

        // Remove NHDisabled SMRs
        smrList = new List<SkinnedMeshRenderer>(GetComponentsInChildren<SkinnedMeshRenderer>());
        // Walks backwards so RemoveAt never shifts entries not yet visited.
        for (int i = smrList.Count - 1; i >= 0; i--)
        {
            if (!smrList[i].enabled)
                smrList.RemoveAt(i);
        }
        _smr = smrList.ToArray();

        // Forced, because every renderer was enabled above and must now match the current flag
        // even if it did not change.
        SetVisible(isVisible, true);
    }

    public void SetSkin(byte[] ii)
    {
        // Keeps the caller's array itself, so Upd's slot mirroring also writes into it.
        itemIds = ii;
        if (gameObject.activeInHierarchy)
            StartCoroutine(UpdC());
    }

    IEnumerator UpdC()
    {
        yield return new WaitForEndOfFrame();
        Upd();
    }

    public void SetVisible(bool v, bool forced = false)
    {
        // Before the first Upd, _smr is null and only the flag is stored, which Upd then applies.
        if (isVisible != v || forced)
        {
            if (_smr != null)
            {
                foreach (var smr in _smr)
                    smr.enabled = v;
            }
            isVisible = v;
        }
    }

    public void GenRandom()
    {
        for (int i = 0; i < itemIds.Length; i++)
        {
            if (i == 5) continue; // Underwear is not used ¯\_(ツ)_/¯
            if (nhItems[i].nhItemArr.Length > 0)
            {
                // Random.Range with ints excludes the upper bound, so a slot with 4 items gets 1
                // to 4.
                byte b = (byte)Random.Range(1, nhItems[i].nhItemArr.Length + 1);
                itemIds[i] = b;
            }
        }

        itemIds[1] = itemIds[0];
        itemIds[15] = itemIds[6];
        itemIds[19] = itemIds[8];

        itemIds[17] = itemIds[16] = itemIds[7] = 0;

        Upd();
    }
}
