/*
 * Picks and applies a customer's look in two steps that share state through network variables. On
 * the server, InitializeSkin rolls a skin set index scaled by the tavern level plus a random
 * deviation, a hair colour, hair and facial-hair or brow variants of that colour, and eyes. Every
 * instance listens for the customer's humanTypeIndex changing and, at the end of that frame,
 * SetRandomSkin reads those indices, builds the matching NHAvatar and hides the other body. Index
 * 0 selects the male lists; any other index selects the female ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NHance.Assets.Scripts.Enums;
using NHance.Assets.Scripts.Interfaces;
using NHance.Assets.Scripts.Items;
using Unity.Netcode;
using UnityEngine;
using NHAvatar = NHance.Assets.Scripts.NHAvatar;
using Random = UnityEngine.Random;

public class CustomerSkins : NetworkBehaviour {
   [Serializable]
   public class CharacterSkins {
      public List<NHItem> skinItems = new List<NHItem>();

      /// <summary>
      /// Picks uniformly from skinItems; the list must not be empty, since Random.Range(0, 0)
      /// returns 0 and indexing an empty list throws.
      /// </summary>
      public NHItem GetRandomItem() {
         return skinItems[Random.Range(0, skinItems.Count)];
      }
   }

   /// <summary>
   /// Every index starts at -1, meaning not rolled yet; InitializeSkin fills them on the server and
   /// SetRandomSkin indexes lists with them, so it must not run while they still hold -1.
   /// </summary>
   private NetworkVariable<int> skinIndex = new NetworkVariable<int>(-1);
   private NetworkVariable<int> colorIndex = new NetworkVariable<int>(-1);
   private NetworkVariable<int> hairIndex = new NetworkVariable<int>(-1);
   private NetworkVariable<int> facialIndex = new NetworkVariable<int>(-1);
   private NetworkVariable<int> eyeIndex = new NetworkVariable<int>(-1);

   [SerializeField] private Customer customer;
   [Space]
   public List<CustomerSkinContainer> humanTypes = new List<CustomerSkinContainer>();

   [SerializeField] private List<CharacterSkins> maleSkins    = new List<CharacterSkins>();
   [SerializeField] private List<CharacterSkins> femaleSkins  = new List<CharacterSkins>();

   [Header("Skins Extractor")]
   [SerializeField] private List<Transform> skinsPresets  = new List<Transform>();
   [SerializeField] private List<string>    excludedItems = new List<string>();

   private List<CharacterSkins> maleSkinsTemp   = new List<CharacterSkins>();
   private List<CharacterSkins> femaleSkinsTemp = new List<CharacterSkins>();

   [Space]
   [Header("Male Hair Settings")]
   [SerializeField] private List<CharacterSkins> hairsByColors  = new List<CharacterSkins>();
   [SerializeField] private List<CharacterSkins> facialByColors = new List<CharacterSkins>();

   [Header("Female Hair Settings")]
   [SerializeField] private List<CharacterSkins> femaleHairsByColors = new List<CharacterSkins>();
   [SerializeField] private List<CharacterSkins> femaleBrowsByColors = new List<CharacterSkins>();

   [Header("Common Settings")]
   public List<NHItem> eyeSkins    = new List<NHItem>();

   [Header("Deviation Chance")]
   [SerializeField] private int minDefaultDeviationValue = -30;
   [SerializeField] private int maxDefaultDeviationValue = 20;
   /// <summary>
   /// Percent chance that the shift is scaled by bigDeviationCoefficient, e.g. -30 becomes -36 with
   /// 1.2.
   /// </summary>
   [SerializeField] private int bigDeviationChance = 5;
   [SerializeField] private float bigDeviationCoefficient = 1.2f;

   /// <summary>
   /// Written by GetSkinIndexDependsOnTavernLevel and read right after by the clamp in
   /// InitializeSkin.
   /// </summary>
   private int skinsCount;
   
   private NHance.Assets.Scripts.NHAvatar avatar;

   public override void OnNetworkSpawn() {
      base.OnNetworkSpawn();
      customer.humanTypeIndex.OnValueChanged += OnTypeIndexChange;
      
      // Initially synced values raise no OnValueChanged, so a client spawning after the type was
      // chosen applies the skin here; -1 means no type yet.
      if (!IsServer && customer.humanTypeIndex.Value != -1) {
         OnTypeIndexChange(customer.humanTypeIndex.Value, customer.humanTypeIndex.Value);
      }
   }
   
   public override void OnNetworkDespawn() {
      base.OnNetworkDespawn();
      customer.humanTypeIndex.OnValueChanged -= OnTypeIndexChange;
   }

   private void OnTypeIndexChange(int prevValue, int newValue) {
      StartCoroutine(SetNewSkin(newValue));
   }

   public void InitializeSkin(int humanTypeIndex) {
      List<CharacterSkins> facialByColorsToUse = humanTypeIndex == 0 ? facialByColors : femaleBrowsByColors;
      List<CharacterSkins> hairsByColorsToUse  = humanTypeIndex == 0 ? hairsByColors  : femaleHairsByColors;

      // C# evaluates arguments left to right, so the call sets skinsCount before skinsCount - 1 is
      // read; the clamp pulls a result equal to skinsCount down to the last index.
      skinIndex.Value   = Mathf.Clamp(GetSkinIndexDependsOnTavernLevel(), 0, skinsCount - 1);
      colorIndex.Value  = Random.Range(0, hairsByColorsToUse.Count);
      // Hair and facial variants share one colorIndex rolled from the hair list, so the facial
      // list needs at least as many colour entries as the hair list.
      hairIndex.Value   = Random.Range(0, hairsByColorsToUse[colorIndex.Value].skinItems.Count);
      facialIndex.Value = Random.Range(0, facialByColorsToUse[colorIndex.Value].skinItems.Count);
      eyeIndex.Value    = Random.Range(0, eyeSkins.Count);
   }

   private IEnumerator SetNewSkin(int newValue) {
      // On the server the callback fires as soon as SpawnSingleCustomer sets humanTypeIndex,
      // before InitializeSkin has filled the indices; waiting for the end of the frame lets that
      // finish first.
      yield return new WaitForEndOfFrame();
      SetRandomSkin(newValue);
   }

   public void SetRandomSkin(int humanTypeIndex) {
      avatar = humanTypes[humanTypeIndex].GetComponent<NHAvatar>();

      List<CharacterSkins> skinTypeToUse      = humanTypeIndex == 0 ? maleSkins  : femaleSkins;
      List<CharacterSkins> facialByColorsToUse = humanTypeIndex == 0 ? facialByColors : femaleBrowsByColors;
      List<CharacterSkins> hairsByColorsToUse  = humanTypeIndex == 0 ? hairsByColors  : femaleHairsByColors;

      // Rebuilds the avatar from scratch with the skin set's items, then eyes, facial item and
      // hair of the chosen colour, before Clean and Compile; afterwards type 0 deactivates
      // humanTypes[1] and any other type deactivates humanTypes[0].
      avatar.ClearItems()
            .SetItems(skinTypeToUse[skinIndex.Value].skinItems.ToArray())
            .SetItem(eyeSkins[eyeIndex.Value])
            .SetItem(facialByColorsToUse[colorIndex.Value].skinItems[facialIndex.Value])
            .SetItem(hairsByColorsToUse[colorIndex.Value].skinItems[hairIndex.Value])
            .Clean()
            .Compile();
      
      (humanTypeIndex == 0 ? humanTypes[1] : humanTypes[0]).gameObject.SetActive(false);
   }

   public int GetSkinIndexDependsOnTavernLevel() {
      // Integer percentage of the level table length, e.g. level 5 with 10 entries gives 50.
      int skinShift = (GameStatus.Instance.level.Value * 100) / GameStatus.Instance.gameStatsConfig.levelExp.Length;

      skinShift  = AddRandomShift(skinShift);
      skinsCount = customer.humanTypeIndex.Value == 0 ? maleSkins.Count : femaleSkins.Count;
      // Maps the shifted percentage onto the skin list, e.g. 40 percent of 20 skins gives index 8.
      int skinNumb = (skinShift * skinsCount) / 100;
      
      // A zero result becomes a random index 0 to 6, and a result equal to the count becomes
      // skinsCount - 5 up to skinsCount, the top value later clamped by the caller.
      skinNumb = skinNumb == 0 ? Random.Range(0, 7) : skinNumb;
      skinNumb = skinNumb == skinsCount ? Random.Range(skinsCount - 5, skinsCount + 1) : skinNumb;

      return skinNumb;
   }

   public int AddRandomShift(int number) {
      // Random.value lies in 0 to 1, so this is a percentage roll against bigDeviationChance.
      float randomNumb = Random.value * 100;
      int result = Random.Range(minDefaultDeviationValue, maxDefaultDeviationValue);

      if (randomNumb < bigDeviationChance) {
         result = Mathf.RoundToInt(result * bigDeviationCoefficient);
      }

      // The result stays a percentage in 0 to 100, e.g. 10 shifted by -30 gives 0.
      return Mathf.Clamp(number + result, 0, 100);
   }
}
