/*
 * Runs one networked garden plot through a cycle of plowing, planting, growing and harvesting,
 * with the server owning all game state and every peer redrawing from it. Player input arrives
 * through the Interactive component's events and becomes server RPCs that check the plot's state
 * and the sender's container before changing anything. The synced variables' change callbacks then
 * drive materials, plant models, prompts and the grow indicator on each peer. While a seed is
 * planted, a once-per-second server coroutine counts down growth, watering and fertilizer, and the
 * plot returns to Abandoned when the crop is taken.
 */
using System;
using System.Collections;
using DG.Tweening;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

public class GardenBed : NetworkBehaviour
    {
        /// <summary>
        /// Stored as a byte so the synced value stays small. The normal order is Abandoned, Plowed,
        /// SeedPlanted, PlantGrown and then back to Abandoned when the plant is taken.
        /// </summary>
        public enum State : byte
        {
            Abandoned,
            Plowed,
            SeedPlanted,
            PlantGrown,
        }
        
        /// <summary>
        /// Set once in Awake. DebugLog.logNothing overrides both logAll and the gardenBed flag.
        /// </summary>
        private bool _debugLog;
        
        public NetworkVariable<State> state;
        /// <summary>
        /// Zero means no seed. Any other value is the seed's item data id, which GardenManager
        /// resolves to plant data.
        /// </summary>
        public NetworkVariable<ushort> currentSeedId;
        /// <summary>
        /// Counts hoe hits while the bed is Abandoned. It is reset to 0 when the bed returns to
        /// Abandoned.
        /// </summary>
        public NetworkVariable<byte> hoeHitCount;
        public NetworkVariable<bool> isWatered;
        public NetworkVariable<bool> isFertilized;
        /// <summary>
        /// When true, the bed's layer objects are moved off the Interactive layer (see
        /// OnSetInactive).
        /// </summary>
        public NetworkVariable<bool> isInactive;
        

        /// <summary>
        /// These timers are plain fields and are not synced. Only server-side code writes them: the
        /// RPCs, LoadGame and the coroutine. Each unit is one coroutine tick of one second.
        /// </summary>
        public ushort remainingGrowTime;
        public ushort remainingWateringTime;
        public ushort remainingFertilizeTime;

        [NonSerialized]
        public SavedGardenBed savedGardenBed; // used on LoadGame

        [Header("Components")] 
        [SerializeField] private NetworkVariable<byte> growPercent;
        [SerializeField] private Transform plantSpawnPoint;
        [SerializeField] private MeshRenderer bedRenderer;
        [SerializeField] private GameObject plantPreview;
        [SerializeField] private GameObject abandonedGrass;
        [SerializeField] private GameObject growIndicatorContainer;
        [SerializeField] private Image growIndicatorOuter;
        [SerializeField] private Image growItemImage;
        [SerializeField] private GameObject hitParticles;
        [SerializeField] private Transform particlesSpawnPoint;
        [SerializeField] private Material abandonedMaterial;
        [SerializeField] private Material plowedMaterial;
        [SerializeField] private Material fertilizedMaterial;
        [SerializeField] private Color dryColor;
        [SerializeField] private Color wateredColor;
        [SerializeField] private ItemData compostData;
        [SerializeField] private ParticleSystem collectPlantParticles;
        [SerializeField] private GameObject[] layerObjects;

        [Header("Sounds")] 
        [SerializeField] private string _plowEventPath;
        [SerializeField] private string _seedPlantEventPath;
        [SerializeField] private string _plantTakeEventPath;
        [SerializeField] private string _fertilizeEventPath;
        
        [Header("Params")]
        [SerializeField] private int targetHoeHitCount = 2;
        /// <summary>
        /// Ticks of watering or fertilizer bonus that each RPC grants. A repeated use resets the
        /// timer to this value and does not add to it.
        /// </summary>
        [SerializeField] private ushort wateringDefaultTime = 5;  
        [SerializeField] private ushort fertilizeDefaultTime = 5;
        
        /// <summary>
        /// Instance of the plant prefab for the current seed. It is created in OnSeedChanged and
        /// destroyed in OnAbandoned.
        /// </summary>
        private GameObject plantView;
        private Interactive interactive;
        /// <summary>
        /// Copied from the plant data whenever a seed is set, so the coroutine can turn the
        /// remaining time into a percentage.
        /// </summary>
        private float plantTotalGrowTime;
        /// <summary>
        /// True between LookOver and LookOut. The grow indicator only opens while the player looks
        /// at the bed.
        /// </summary>
        private bool isLooking = false;
        private bool _playerInvSubscribed = false;
        
        

        #region Init

        private void Awake()
        {
            // The debug flag must be set before the callbacks below can fire, because they read
            // it.
            _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.gardenBed);
            
            interactive = GetComponent<Interactive>();
            // Starts the indicator tween toward scale 0, which deactivates the container when it
            // completes. The indicator therefore stays hidden until the player looks at a planted
            // bed.
            DisableGrowIndicator();

            interactive.onInteract += Interact;
            interactive.onInteractTool += OnInteractTool;
            
            // Every visual reaction goes through these callbacks, so one place handles server-side
            // changes, client replication and the replay in OnNetworkSpawn.
            state.OnValueChanged += OnState;
            isWatered.OnValueChanged += OnWatering;
            isFertilized.OnValueChanged += OnFertilize;
            currentSeedId.OnValueChanged += OnSeedChanged;
            growPercent.OnValueChanged += OnGrowPercentChanged;
            hoeHitCount.OnValueChanged += OnHoeHit;
            isInactive.OnValueChanged += OnSetInactive;
            
        }

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();
            // On the server, LoadGame writes the saved values into the synced variables, and that
            // fires the callbacks subscribed in Awake.
            if (IsServer)
            {
                LoadGame();
            }
            else // IsClient
            {
                // A joining client receives values that are already set, so each callback is
                // called by hand with the default value as the previous one. Seed comes before
                // state so that plantView exists before OnPlantGrown calls ActivatePlant on it.
                if (currentSeedId.Value > 0)
                {
                    OnSeedChanged(0, currentSeedId.Value);
                }
                if (state.Value != State.Abandoned)
                {
                    OnState(State.Abandoned, state.Value);
                }
                if (isWatered.Value)
                {
                    OnWatering(false, isWatered.Value);
                }
                if (isFertilized.Value)
                {
                    OnFertilize(false, isFertilized.Value);
                }
                if (isInactive.Value)
                {
                    OnSetInactive(false, isInactive.Value);
                }
            }
        }
        
        public override void OnNetworkDespawn()
        {
            base.OnNetworkDespawn();
            interactive.onInteract -= Interact;
            interactive.onInteractTool -= OnInteractTool;
            state.OnValueChanged -= OnState;
            isWatered.OnValueChanged -= OnWatering;
            isFertilized.OnValueChanged -= OnFertilize;
            currentSeedId.OnValueChanged -= OnSeedChanged;
            growPercent.OnValueChanged -= OnGrowPercentChanged;
            hoeHitCount.OnValueChanged -= OnHoeHit;
            
            // The flag is only true after LookOver subscribed and before LookOut removed the
            // handler.
            if (_playerInvSubscribed)
                PlayerInventory.Instance.onSelectedSlotChanged -= OnSelectedSlotChanged;
        }

        /// <summary>
        /// Applies saved data only while SaveManager reports a load in progress and a
        /// SavedGardenBed was assigned beforehand. Otherwise the bed keeps its defaults.
        /// </summary>
        private void LoadGame()
        {
            if (SaveManager.Instance.isLoadingGame && savedGardenBed != null)
            {
                if (_debugLog)
                {
                    Debug.Log($"GardenBed.LoadGame state={savedGardenBed.state}, seed={savedGardenBed.currentSeedId}, g={savedGardenBed.remainingGrowTime}, w={savedGardenBed.remainingWateringTime}, f={savedGardenBed.remainingFertilizeTime}");
                }

                // Seed is set before state. OnSeedChanged then sets plantTotalGrowTime and spawns
                // plantView before OnState starts the coroutine or activates the grown plant.
                currentSeedId.Value = savedGardenBed.currentSeedId;
                state.Value = (State)savedGardenBed.state;
                // The grow timer is set after the state change, but the coroutine only reads it
                // after its first one-second wait.
                remainingGrowTime = savedGardenBed.remainingGrowTime;
                remainingWateringTime = savedGardenBed.remainingWateringTime;
                // The watered and fertilized flags are derived from their timers, so a saved timer
                // of 0 loads as not watered.
                isWatered.Value = remainingWateringTime > 0;
                remainingFertilizeTime = savedGardenBed.remainingFertilizeTime;
                isFertilized.Value = remainingFertilizeTime > 0;

            }
        }
        
        #endregion
        
        /// <summary>
        /// Server-only tick loop that OnSeedPlanted starts. It ends when the state leaves
        /// SeedPlanted. Each pass waits one second and then advances growth by 1, 2 or 4 units,
        /// depending on watering and fertilizer.
        /// </summary>
        private IEnumerator UpdateC()
        {

            while (state.Value == State.SeedPlanted)
            {
                yield return new WaitForSeconds(1f);
                var multi1 = isWatered.Value ? 2 : 1;
                var multi2 = isFertilized.Value ? 2 : 1;
                // Example: growTime 10 on a bed that is both watered and fertilized gives v=4.
                // Remaining time goes 10→6 (40%), then 6→2 (80%). On the third tick 2 is less than
                // 4, so the plant is grown.
                var v = (ushort)(multi1 * multi2);
                // When less than one step is left, the plant completes instead of subtracting,
                // which would wrap the ushort below zero. The percentage is not set to 100 here.
                // FillGrowIndicator fills the bar instead.
                if (remainingGrowTime >= v) // growing
                {
                    remainingGrowTime = (ushort)(remainingGrowTime - v);
                    growPercent.Value = (byte)(100f * (plantTotalGrowTime - remainingGrowTime) / plantTotalGrowTime);
                }
                else // complete
                {
                    // The rest of this pass still runs, and the while test then ends the loop.
                    state.Value = State.PlantGrown;
                }
                // The multiplier above was read before this countdown. With the default 5, the
                // timer reaches 0 on the fifth tick and the flag clears on the sixth, after that
                // tick has still grown at double rate.
                if (remainingWateringTime > 0)
                {
                    remainingWateringTime--;
                }
                else if (isWatered.Value)
                {
                    isWatered.Value = false;
                }
                if (remainingFertilizeTime > 0)
                {
                    remainingFertilizeTime--;
                }
                else if (isFertilized.Value)
                {
                    isFertilized.Value = false;
                }
            }
        }


        #region Updaters

        private void OnState(State previousvalue, State newvalue)
        {
            // Guards against calls where the value did not change, including the manual replay in
            // OnNetworkSpawn.
            if (previousvalue == newvalue) return;

            if (_debugLog)
            {
                Debug.Log($"GardenBed.OnState {newvalue}");
            }
            
            switch (state.Value)
            {
                case State.Abandoned:
                    OnAbandoned();
                    break;
                case State.Plowed:
                    OnPlowed();
                    break;
                case State.SeedPlanted:
                    OnSeedPlanted();
                    break;
                case State.PlantGrown:
                    OnPlantGrown();
                    break;
                default:
                    break;
            }
        }
        
        private void OnAbandoned()
        {
            // Only the server may write the synced variables. Clients run just the visual part
            // that follows.
            if (IsServer)
            {
                hoeHitCount.Value = 0;
                currentSeedId.Value = 0;
                growPercent.Value = 0;
                isWatered.Value = false;
                isFertilized.Value = false;
                remainingWateringTime = 0;
                remainingFertilizeTime = 0;
            }
            MaterialUpd();
            
            // The particles only play when a plant model existed, that is, after a harvest.
            if (plantView != null)
            {
                Destroy(plantView);
                collectPlantParticles.Play();
            }

            // Removes both the press prompt and the hold prompt. The bed can then only be worked
            // with a tool.
            interactive.SetInteractParams(Interactive.Event.UseUp, false, "", 0);
            interactive.SetInteractParams(Interactive.Event.UseHold, false, "", 0);
            growIndicatorOuter.fillAmount = 0;
            DisableGrowIndicator();
        }

        private void OnPlowed()
        {
            MaterialUpd();
            // Once plowed, pressing use with a seed selected plants it.
            interactive.SetInteractParams(Interactive.Event.UseUp, true, "InteractivePressGardenBedPlantSeed", 0);
        }

        private void OnSeedPlanted()
        {
            MaterialUpd();
            // enable fertilize interaction
            if (!isFertilized.Value)
                interactive.SetInteractParams(Interactive.Event.UseUp, true, "InteractivePressGardenBedFertilize", 0);
            else
                interactive.SetInteractParams(Interactive.Event.UseUp, false, "", 0);
            
            // Only the server advances growth. Clients follow through growPercent and state.
            if (IsServer)
                StartCoroutine(UpdateC());
        }
        
        private void OnPlantGrown()
        {
            MaterialUpd();
            ActivatePlant();
            SetInteractiveParams();
            FillGrowIndicator();
        }
        
        /// <summary>
        /// Swaps the press prompt for a hold prompt. Holding use is what triggers
        /// TakeGrownPlantServerRpc in Interact.
        /// </summary>
        private void SetInteractiveParams()
        {
            interactive.SetInteractParams(Interactive.Event.UseUp, false, "", 0);
            interactive.SetInteractParams(Interactive.Event.UseHold, true, "InteractiveHoldGardenBedTakePlant", 0);
        }
        
        /// <summary>
        /// The plant prefab has two children: the first is shown while growing and the second when
        /// grown. This hides the first and pops the second in with a scale tween linked to the
        /// plant's lifetime.
        /// </summary>
        private void ActivatePlant()
        {
            plantView.transform.GetChild(0).gameObject.SetActive(false);
            plantView.transform.GetChild(1).DOScale(Vector3.one, 0.3f).From(Vector3.zero).SetEase(Ease.OutBack).SetLink(plantView.gameObject);
            plantView.transform.GetChild(1).gameObject.SetActive(true);
        }

        private void FillGrowIndicator()
        {
            growIndicatorOuter.fillAmount = 1;
        }
        
        /// <summary>
        /// Shows the seed preview only when the bed is plowed and empty and the selected item
        /// resolves to seed-type data. Otherwise it hides the preview. The slot arguments are not
        /// used, which is why Interact can call this with zeros.
        /// </summary>
        private void OnSelectedSlotChanged(byte prevSlot, byte newSlot)
        {
            if (SeedCanBePlanted() && PlayerInventory.Instance.selectedItemDataId != 0)
            {
                if (ItemManager.Instance.GetItemData(PlayerInventory.Instance.selectedItemDataId, out var itemData))
                {
                    if (itemData.type == ItemData.Type.Seed)
                    {
                        plantPreview.SetActive(true);
                    }
                }
                else
                {
                    Debug.Log($"GardenBed.OnSelectedSlotChanged no itemData with id={PlayerInventory.Instance.selectedItemDataId}");
                }
            }
            else
            {
                if (plantPreview.activeSelf)
                    plantPreview.SetActive(false);
            }
        }

        private void OnGrowPercentChanged(byte prevValue, byte newValue)
        {
            // growPercent 40 animates the fill to 0.4 over 0.3 seconds.
            growIndicatorOuter.DOFillAmount(newValue / 100f, 0.3f);
        }

        private void OnSeedChanged(ushort prevValue, ushort newValue)
        {
            if (prevValue == newValue) return;
            
            if (_debugLog)
            {
                Debug.Log($"GardenBed.OnSeedChanged {prevValue}->{newValue}");
            }
            
            // Resetting the seed to 0 does nothing here. The old model is removed in OnAbandoned
            // instead.
            if (newValue > 0)
            {
                var plantData = GardenManager.Instance.GetPlantData(newValue);
                plantTotalGrowTime = plantData.growTime;
                // The plant model is parented to the bed, so it moves and is destroyed together
                // with the bed.
                plantView = Instantiate(plantData.plantView, plantSpawnPoint.position, Quaternion.identity, transform);
                plantView.transform.GetChild(0).DOScale(Vector3.one, 0.3f).From(Vector3.zero).SetEase(Ease.OutBack).SetLink(plantView.gameObject);
                plantView.transform.GetChild(0).gameObject.SetActive(true);
                plantPreview.SetActive(false);
                growItemImage.sprite = plantData.grownPlantItem.icon;
                // This only shows the indicator if the player is already looking at the bed.
                EnableGrowIndicator();
            }
        }
        
        private void OnWatering(bool prevValue, bool newValue)
        {
            if (prevValue == newValue) return;
            
            if (_debugLog)
            {
                Debug.Log($"GardenBed.OnWatering {newValue}");
            }
            
            MaterialUpd();
        }

        private void OnFertilize(bool prevValue, bool newValue)
        {
            if (prevValue == newValue) return;
            
            if (_debugLog)
            {
                Debug.Log($"GardenBed.OnFertilize {newValue}, {isWatered.Value}");
            }

            // Removes the fertilize prompt once compost is applied to a planted bed. On a plowed
            // bed without a seed, the planting prompt stays.
            if (newValue == true && currentSeedId.Value > 0)
            {
                interactive.SetInteractParams(Interactive.Event.UseUp, false, "", 0);
            }
            
            MaterialUpd();
        }

        private void OnHoeHit(byte prevValue, byte newValue)
        {
            // Particles appear only when the count goes up, so the reset to 0 in OnAbandoned
            // produces none.
            if (newValue > prevValue)
                Instantiate(hitParticles, particlesSpawnPoint.position, Quaternion.identity);
        }
        
        #endregion


        #region Logic

        private bool SeedCanBePlanted()
        {
            return state.Value == State.Plowed && currentSeedId.Value == 0;
        }
        
        /// <summary>
        /// Client-side entry point for Interactive events. Each action calls its server RPC and,
        /// where there is one, plays its sound locally and also asks the server to play it. The
        /// server RPCs check the state again, because this side only filters on what the client
        /// sees.
        /// </summary>
        public void Interact(Interactive.Event e, ushort itemDataId, uint itemId)
        {
            if (e == Interactive.Event.UseUp)
            {
                // Compost is checked first. If a compost id also counted as a seed, it would still
                // fertilize rather than plant.
                if (itemDataId == compostData.id && !isFertilized.Value)
                {
                    FertilizeBedServerRpc();
                    var gardenBedFertilizeSoundResource = SoundEvent.GardenFertilize;
                    SoundManager.Instance.Play(gardenBedFertilizeSoundResource, transform.position);
                    SoundManager.Instance.PlayServerRpc(gardenBedFertilizeSoundResource, transform.position,
                        true);
                }
                else if (itemDataId > 0)
                {
                    if (GardenManager.Instance.IsSeed(itemDataId))
                    {
                        if (state.Value == State.Plowed)
                        {
                            PlantSeedServerRpc(itemId);
                            var gardenBedPlantSeedSoundResource = SoundEvent.GardenPlantSeed;
                            SoundManager.Instance.Play(gardenBedPlantSeedSoundResource, transform.position);
                            SoundManager.Instance.PlayServerRpc(gardenBedPlantSeedSoundResource, transform.position, true);
                        }
                    }
                }
            }

            if (e == Interactive.Event.UseHold)
            {
                TakeGrownPlantServerRpc();
                var gardenBedTakePlantSoundResource = SoundEvent.GardenPlantTake;
                SoundManager.Instance.Play(gardenBedTakePlantSoundResource, transform.position);
                SoundManager.Instance.PlayServerRpc(gardenBedTakePlantSoundResource, transform.position, true);
            }
            
            // Each LookOver subscribes the bed to inventory slot changes so the seed preview
            // follows the selected slot. LookOut removes the subscription.
            if (e == Interactive.Event.LookOver)
            {
                PlayerInventory.Instance.onSelectedSlotChanged += OnSelectedSlotChanged;
                _playerInvSubscribed = true;
                isLooking = true;
                // Refreshes the preview at once for the slot already selected, without waiting for
                // a change.
                OnSelectedSlotChanged(0,0); // update info
                EnableGrowIndicator();
            }

            if (e == Interactive.Event.LookOut)
            {
                isLooking = false;
                DisableGrowIndicator();
                plantPreview.SetActive(false);
                PlayerInventory.Instance.onSelectedSlotChanged -= OnSelectedSlotChanged;
                _playerInvSubscribed = false;
            }
        }

        [ServerRpc(RequireOwnership = false)]
        public void FertilizeBedServerRpc(ServerRpcParams serverRpcParams = default)
        {
            // Ignores calls that arrive when the network manager is missing or not listening. The
            // same guard opens every RPC below.
            if (NetworkManager is not { IsListening: true }) return;
            
            if (_debugLog)
            {
                Debug.Log($"GardenBed.FertilizeBedServerRpc");
            }

            var cState = state.Value;
            // Fertilizer is accepted on Plowed and SeedPlanted beds only.
            if (cState == State.Abandoned || cState == State.PlantGrown) return;
            
            var clientId = serverRpcParams.Receive.SenderClientId;
            if (!ContainerManager.Instance.GetPlayerContainer(clientId, out var cont))
            {
                Debug.Log($"GardenBed.FertilizeBedServerRpc GetPlayerContainer clientId={clientId}");
                return;
            }

            // The bed is only fertilized if the sender's container actually gave up one compost. A
            // failed removal changes nothing.
            if (cont.RemoveAmount(compostData.id, 1))
            {
                if (!isFertilized.Value)
                    isFertilized.Value = true;
                remainingFertilizeTime = fertilizeDefaultTime;
            }
        }
        
        [ServerRpc(RequireOwnership = false)]
        private void PlantSeedServerRpc(uint itemId, ServerRpcParams serverRpcParams = default)
        {
            if (NetworkManager is not { IsListening: true }) return;
            
            if (state.Value != State.Plowed) return;
            
            var clientId = serverRpcParams.Receive.SenderClientId;
            if (!ContainerManager.Instance.GetPlayerContainer(clientId, out var cont))
            {
                Debug.Log($"GardenBed.PlantSeedServerRpc GetPlayerContainer clientId={clientId}");
                return;
            }
            
            // The item is looked up by its instance id in the sender's own container, so a client
            // can only plant seeds it holds. Its data id must still be a seed.
            if (cont.GetItemById(itemId, out var item, false))
            {
                if (!GardenManager.Instance.IsSeed(item.dataId))
                {
                    Debug.Log($"GardenBed.PlantSeedServerRpc item dataId={item.dataId} is not a seed, clientId={clientId}");
                    return;
                }

                // Uses up one seed. The stack is removed when it reaches zero, and otherwise the
                // lower amount is written back.
                item.amount--;
                if (item.amount == 0)
                {
                    cont.RemoveItemById(itemId);
                }
                else
                {
                    cont.SetItemById(item.id, item);
                }

                // The seed is set before the state so that OnSeedChanged has set
                // plantTotalGrowTime before OnSeedPlanted starts the coroutine.
                currentSeedId.Value = item.dataId;

                var plantData = GardenManager.Instance.GetPlantData(item.dataId);
                remainingGrowTime = plantData.growTime;
                state.Value = State.SeedPlanted;
                Game.Instance.InvokeGameEvent(GameEvent.PlantSeed, item.dataId, 1);
            }
        }

        [ServerRpc(RequireOwnership = false)]
        public void TakeGrownPlantServerRpc(ServerRpcParams serverRpcParams = default)
        {
            if (NetworkManager is not { IsListening: true }) return;

            // Both checks are needed, so a repeated hold on a plot that was already harvested
            // yields nothing.
            if (currentSeedId.Value == 0 || state.Value != State.PlantGrown) return;
            
            var clientId = serverRpcParams.Receive.SenderClientId;
            if (!ContainerManager.Instance.GetPlayerContainer(clientId, out var cont))
            {
                Debug.Log($"GardenBed.TakeGrownPlantServerRpc GetPlayerContainer clientId={clientId}");
                return;
            }

            var plantData = GardenManager.Instance.GetPlantData(currentSeedId.Value);
            var newItemData = plantData.grownPlantItem;
            var newItem = new Item(newItemData);
            newItem.amount = plantData.takeAmount;
            
            // Passes the player's drop position along with the crop item, whose amount comes from
            // the plant data.
            cont.AddNewItem(newItem, PlayerManager.Instance.GetPlayerDropPos(clientId), false);


            // Going back to Abandoned makes OnAbandoned on the server reset the seed, progress,
            // flags, timers and hoe count.
            state.Value = State.Abandoned;
            Game.Instance.InvokeGameEvent(GameEvent.TakePlant, newItemData.id, 1);
        }

        private void OnInteractTool(ushort toolItemId)
        {
            if (_debugLog)
            {
                Debug.Log($"GardenBed.OnInteractTool");
            }
            
            // Tool ids are compared directly. One id plows and plays the plow sound, and the other
            // waters without a sound.
            if (toolItemId == 302) // hoe
            {
                PlowBedServerRpc();
 
                var gardenBedPlowSoundResource = SoundEvent.GardenPlow;
                SoundManager.Instance.Play(gardenBedPlowSoundResource, transform.position);
                SoundManager.Instance.PlayServerRpc(gardenBedPlowSoundResource,
                    transform.position, true);
            }
            else if (toolItemId == 303) // can
            {
                WaterBedServerRpc();
            }
        }
        
        [ServerRpc(RequireOwnership = false)]
        public void PlowBedServerRpc()
        {
            if (NetworkManager is not { IsListening: true }) return;
            
            if (_debugLog)
            {
                Debug.Log($"GardenBed.PlowBedServerRpc hoeHitCount={hoeHitCount.Value}");
            }
            
            // Hits on a bed that is already plowed or planted are ignored and do not raise the
            // count.
            if (state.Value != State.Abandoned) return;
            
            hoeHitCount.Value++;
            // The count is compared as an int against targetHoeHitCount. Each hit that does not
            // reach the target only raises the count and spawns particles through OnHoeHit.
            if (hoeHitCount.Value >= targetHoeHitCount)
            {
                state.Value = State.Plowed;
                Game.Instance.InvokeGameEvent(GameEvent.PlowBed, 1, 1);
            }
        }
        
        [ServerRpc(RequireOwnership = false)]
        public void WaterBedServerRpc()
        {
            if (NetworkManager is not { IsListening: true }) return;
            
            var cState = state.Value;
            // Watering uses up no item. It only refreshes the timer on a Plowed or planted bed.
            if (cState == State.Abandoned || cState == State.PlantGrown) return;
            
            if (!isWatered.Value)
                isWatered.Value = true;
            remainingWateringTime = wateringDefaultTime;
        }
        

        private void EnableGrowIndicator()
        {
            // The indicator opens only for a bed with a seed that is being looked at, which is why
            // OnSeedChanged and the LookOver handler both call this.
            if (currentSeedId.Value != 0 && isLooking)
            {
                // Kills any shrink tween still running, so its OnComplete can't deactivate the
                // container after it has been reopened.
                growIndicatorContainer.transform.DOKill();
                growIndicatorContainer.transform.DOScale(1f, 0.3f).From(0).SetEase(Ease.OutBack)
                    .SetLink(growIndicatorContainer.gameObject);
                growIndicatorContainer.SetActive(true);
            }
        }
        private void DisableGrowIndicator()
        {
            // The container is deactivated only when the shrink finishes. Linking the tween to the
            // object stops it if the object is destroyed first.
            growIndicatorContainer.transform.DOScale(0, 0.3f).SetEase(Ease.InBack)
                .OnComplete(() =>
                {
                    growIndicatorContainer.SetActive(false);
                }).SetLink(growIndicatorContainer.gameObject);
        }

        #endregion


        #region Visual

        /// <summary>
        /// Chooses one of five looks from state, fertilized and watered, checked in that order, so
        /// Abandoned wins over any leftover flags. Watered means the wetter color with gloss 0.65,
        /// and dry means the dry color with gloss 1.
        /// </summary>
        private void MaterialUpd()
        {
            if (_debugLog)
            {
                Debug.Log($"GardenBed.MaterialUpd");
            }

            if (state.Value == State.Abandoned)
            {
                if (_debugLog)
                {
                    Debug.Log($"- 1");
                }
                abandonedGrass.SetActive(true);
                // Reading renderer.material after the assignment returns the renderer's own
                // instance, so the color tween and the gloss change don't alter the shared asset.
                bedRenderer.material = abandonedMaterial;
                bedRenderer.material.DOColor(dryColor, 0.3f);
                bedRenderer.material.SetFloat("_Glossiness", 1f);
            }
            else if (isFertilized.Value && isWatered.Value)
            {
                if (_debugLog)
                {
                    Debug.Log($"- 2");
                }
                abandonedGrass.SetActive(false);
                // The fertilized look builds a new material copied from the asset on each call and
                // tweens the copy before assigning it.
                var mat = new Material(fertilizedMaterial);
                mat.DOColor(wateredColor, 0.3f);
                mat.SetFloat("_Glossiness", 0.65f);
                bedRenderer.material = mat;
            }
            else if (isFertilized.Value)
            {
                if (_debugLog)
                {
                    Debug.Log($"- 3");
                }
                abandonedGrass.SetActive(false);
                var mat = new Material(fertilizedMaterial);
                mat.DOColor(dryColor, 0.3f);
                mat.SetFloat("_Glossiness", 1f);
                bedRenderer.material = mat;
            }
            else if (isWatered.Value)
            {
                if (_debugLog)
                {
                    Debug.Log($"- 4");
                }
                abandonedGrass.SetActive(false);
                bedRenderer.material = plowedMaterial;
                bedRenderer.material.DOColor(wateredColor, 0.3f);
                bedRenderer.material.SetFloat("_Glossiness", 0.65f);
            }
            else
            {
                if (_debugLog)
                {
                    Debug.Log($"- 5");
                }
                abandonedGrass.SetActive(false);
                bedRenderer.material = plowedMaterial;
                bedRenderer.material.DOColor(dryColor, 0.3f);
                bedRenderer.material.SetFloat("_Glossiness", 1f);
            }
        }
        
        #endregion


        /// <summary>
        /// Moves every object in layerObjects to the Interactive layer when true and to the Default
        /// layer when false.
        /// </summary>
        public void SetInteractive(bool v)
        {
            var invLayer = LayerMask.NameToLayer("Interactive");
            var defaultLayer = LayerMask.NameToLayer("Default");
            foreach (var obj in layerObjects)
            {
                obj.layer = v ? invLayer : defaultLayer;
            }
        }

        private void OnSetInactive(bool previousvalue, bool newvalue)
        {
            if (newvalue != previousvalue)
            {
                // The synced flag means inactive, so true removes the bed from the Interactive
                // layer.
                SetInteractive(!newvalue);
            }
        }

    }
