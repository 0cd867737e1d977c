/*
 * Runs a quest-giving NPC's dialog in a networked game. The server polls player distance, moves
 * through quest stages (questDialogs indexed by questState) and steps through dialog lines, and
 * clients display the result. Four server-written network variables hold the shared state:
 * isActive, questState, dialogState (a State value) and lineState (a 1-based line number, where 0
 * means no line). Each change of lineState on the server runs OnLineState, which broadcasts that
 * line and starts a timer that moves on to the next line while a player stays around. Pressing
 * interact sends InteractServerRpc and holding sends SkipDialogServerRpc. Finishing or skipping a
 * stage's first dialog hands out items and money, starts a quest and moves to QuestGiven.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using FMOD.Studio;
using FMODUnity;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;

public class QuestGiver : NetworkBehaviour
{
    private bool _debugLog;
    public byte id;
    public QuestDialogData[] questDialogs;
    public QuestData continueTalkQuestData;

    public UnityEvent onActivation;
    public UnityEvent onDeactivation;

    
    /// <summary>
    /// Source of this NPC's press and hold events. OnNetworkSpawn subscribes to it on every
    /// instance.
    /// </summary>
    private Interactive _interactive;
    
    /// <summary>
    /// Dialog phase stored in dialogState as a byte. Idle has no dialog running, FirstDialog is
    /// playing the stage's one-time lines, QuestGiven has those lines finished, and RepeatDialog is
    /// cycling the stage's repeat lines.
    /// </summary>
    public enum State : byte
    {
        Idle,
        FirstDialog,
        QuestGiven,
        RepeatDialog
    }

    /// <summary>
    /// isActive drives gameObject.SetActive on all peers. questState indexes questDialogs.
    /// lineState 0 clears the shown line, and a value n shows entry n-1 of the current dialog
    /// array.
    /// </summary>
    [NonSerialized] public NetworkVariable<bool> isActive = new NetworkVariable<bool>(false, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
    [NonSerialized] public NetworkVariable<byte> questState = new NetworkVariable<byte>(0, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
    [NonSerialized] public NetworkVariable<byte> dialogState = new NetworkVariable<byte>(0, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
    [NonSerialized] public NetworkVariable<byte> lineState = new NetworkVariable<byte>(0, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
    
    
    /// <summary>
    /// The x value is the distance at which a player counts as arriving. The y value is the wider
    /// distance for leaving, for hearing and seeing lines, and for keeping a dialog going.
    /// </summary>
    public Vector2 speakRange = new Vector2(10f, 15f);
    /// <summary>
    /// Minimum gap in seconds between an automatic or pressed line advance and the next press that
    /// InteractServerRpc will handle.
    /// </summary>
    private float _dialogLineShowTimeLength = 1f;
    
    /// <summary>
    /// dialogCoroutine is the running ContinueDialogC. inDialog is true while it waits, so
    /// OnLineState can stop the timer for the previous line.
    /// </summary>
    private Coroutine stateCoroutine, dialogCoroutine;
    private bool inDialog;
    /// <summary>
    /// Set as a side effect of every distance scan. OnLineState falls back on it for player-spoken
    /// lines, and GoFirstDialog uses it as the default recipient of items.
    /// </summary>
    private PlayerNet nearestPlayer;
    /// <summary>
    /// Guards against starting a second CheckDistToPlayers loop from OnNetworkSpawn and OnActive.
    /// </summary>
    private bool _isCoroutineRunning;
    public bool initActive;

    [SerializeField] private Color _npcColor = new Color(0.8f, 0.8f, 1f);

    public Action<ulong> onPlayerCome;
    public Action<ulong> onPlayerGone;
    public Action<ulong> onTalk;
    private byte _dialogLineShowed;
    private float _dialogLineShowTimeStart;

    private bool _useSound = true;
    
    /// <summary>
    /// The single voice instance this NPC is playing. PlaySound stops it before starting the next
    /// one.
    /// </summary>
    private EventInstance _soundEventInstance;
    public Transform voiceEmitterTransform = null;

    /// <summary>
    /// The last client that pressed interact. It defaults to PlayerNet.Instance at spawn so that
    /// OnLineState has a player before anyone interacts.
    /// </summary>
    private PlayerNet _currentPlayer;


    private void Awake()
    {
        // logNothing overrides both logAll and the per-component questGiver flag.
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.questGiver);
        _interactive = GetComponent<Interactive>();
        // Without an assigned emitter, the NPC's voice is attached to its own transform.
        if (voiceEmitterTransform == null) voiceEmitterTransform = transform;
    }
    void Start()
    {
    }
    
    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();
        _interactive.onInteract += OnInteract;
        
        // Every peer mirrors isActive. Applying the current value right away syncs a late-joining
        // client to the value it already has.
        isActive.OnValueChanged += OnActive;
        OnActive(false, isActive.Value);

        // Only debug builds set up the hold interaction labelled Skip, which is the path that
        // reaches SkipDialogServerRpc.
        if (Debug.isDebugBuild) 
            _interactive.SetInteractParams(Interactive.Event.UseHold, true, "Skip");

        if (!IsServer) return;
        
        // Only the server reacts to the dialog variables, because only it advances lines and
        // broadcasts them.
        questState.OnValueChanged += OnQuestState;
        dialogState.OnValueChanged += OnDialogState;
        lineState.OnValueChanged += OnLineState;
        
        // Replays the current values through the handlers. For questState the previous and new
        // values are equal, so OnQuestState resets nothing.
        OnQuestState(questState.Value, questState.Value);
        OnDialogState(dialogState.Value, dialogState.Value);
        OnLineState(lineState.Value, lineState.Value);

        isActive.Value = initActive;
        gameObject.SetActive(initActive);

        _currentPlayer = PlayerNet.Instance;
        
        // OnActive can already have started the loop during this spawn, so the flag stops a
        // duplicate.
        if (gameObject.activeInHierarchy && !_isCoroutineRunning) StartCoroutine(CheckDistToPlayers());
    }

    /// <summary>
    /// Unsubscribes in the same split as OnNetworkSpawn: isActive on every peer, the dialog
    /// variables only on the server.
    /// </summary>
    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();
        _interactive.onInteract -= OnInteract;
        
        isActive.OnValueChanged -= OnActive;
        if (!IsServer) return;
        
        questState.OnValueChanged -= OnQuestState;
        dialogState.OnValueChanged -= OnDialogState;
        lineState.OnValueChanged -= OnLineState;
    }

    /// <summary>
    /// Activation callbacks fire only on a real change. A repeated false at spawn or a repeated
    /// true fires neither event.
    /// </summary>
    private void OnActive(bool previousvalue, bool newvalue)
    {
        if (_debugLog) Debug.Log(string.Format("QuestGiver.OnActive {0}", newvalue));
        
        gameObject.SetActive(newvalue);
        // Deactivation stops the distance check without letting it clear its flag.
        if (!newvalue) _isCoroutineRunning = false;
        if (IsServer & newvalue && !_isCoroutineRunning) StartCoroutine(CheckDistToPlayers());
        
        if (newvalue && !previousvalue)
        {
            onActivation?.Invoke();
        }
        else if (!newvalue && previousvalue)
        {
            onDeactivation?.Invoke();
        }
    }

    

    /// <summary>
    /// On the server this assignment runs OnDialogState immediately, and that handler only logs.
    /// </summary>
    private void SetState(State s)
    {
        dialogState.Value = (byte)s;
    }

    /// <summary>
    /// Server-side proximity loop with hysteresis, checked every 0.25 s. A player arrives below
    /// speakRange.x and leaves above speakRange.y, and nothing changes in between. With the
    /// defaults 10 and 15, a player who came within 9 and stepped back to 12 still counts as near.
    /// The loop ends once the object goes inactive.
    /// </summary>
    private IEnumerator CheckDistToPlayers()
    {
        bool nearPlayer = false;
        _isCoroutineRunning = true;
        while (gameObject.activeInHierarchy)
        {
            ulong clientId;
            var distance = DistToNearestPlayer(out clientId);
            if (distance < speakRange.x && !nearPlayer)
            {
                OnPlayerCome(clientId);
                nearPlayer = true;
            }
            else if (distance > speakRange.y & nearPlayer)
            {
                OnPlayerGone(clientId);
                nearPlayer = false;
            }

            yield return new WaitForSeconds(0.25f);
        }
        _isCoroutineRunning = false;
    }

    /// <summary>
    /// Scans all registered players, leaves the closest within 999 units in nearestPlayer, and
    /// reports whether that player is inside speakRange.x.
    /// </summary>
    private bool IsPlayersNear()
    {
        float minDist = 999f;
        foreach (var player in PlayerManager.Instance.players.Values)
        {
            var dist = Vector3.Distance(player.transform.position, transform.position);
            if (dist < minDist)
            {
                minDist = dist;
                nearestPlayer = player;
            }
        }

        return minDist < speakRange.x;
    }

    /// <summary>
    /// Same scan as IsPlayersNear but tested against the wider speakRange.y. ContinueDialogC uses
    /// it to decide whether the dialog should go on.
    /// </summary>
    private bool IsPlayersAround()
    {
        float minDist = 999f;
        foreach (var player in PlayerManager.Instance.players.Values)
        {
            var dist = Vector3.Distance(player.transform.position, transform.position);
            if (dist < minDist)
            {
                minDist = dist;
                nearestPlayer = player;
            }
        }

        return minDist < speakRange.y;
    }

    /// <summary>
    /// Returns the smallest player distance and its owner's client id. With no player closer than
    /// 999, the result is 999 and clientId stays 0, so the arrival test in CheckDistToPlayers
    /// fails.
    /// </summary>
    private float DistToNearestPlayer(out ulong clientId)
    {
        float minDist = 999f;
        clientId = 0;
        foreach (var player in PlayerManager.Instance.players.Values)
        {
            var dist = Vector3.Distance(player.transform.position, transform.position);
            if (dist < minDist)
            {
                minDist = dist;
                nearestPlayer = player;
                clientId = player.OwnerClientId;
            }
        }

        return minDist;
    }

    

    /// <summary>
    /// The stage is advanced first, so the greeting comes from the stage whose conditions were just
    /// re-checked. The Idle argument leaves any advanced stage in Idle.
    /// </summary>
    private void OnPlayerCome(ulong clientId)
    {
        if (_debugLog) Debug.Log("QuestGiver.OnPlayerCome");

        CheckQuestState(State.Idle);
        
        var dialogLine = questDialogs[questState.Value].hello;

        var color = dialogLine.speaker == DialogLine.Speaker.NPC ? _npcColor : Color.white;
        // No speaker id is passed, so the greeting's voice comes from the NPC's own emitter.
        BroadcastClientRpc(dialogLine.text, dialogLine.time, color, dialogLine.soundId);

        onPlayerCome?.Invoke(clientId);
    }

    private void OnPlayerGone(ulong clientId)
    {
        if (_debugLog) Debug.Log("QuestGiver.OnPlayerGone");
        if (dialogState.Value == (byte)State.FirstDialog) SetState(State.Idle);
        else if (dialogState.Value == (byte)State.RepeatDialog) SetState(State.QuestGiven);

        onPlayerGone?.Invoke(clientId);
    }

    /// <summary>
    /// Runs on each client. The hold filter reads that client's synced copy of dialogState, and
    /// SkipDialogServerRpc checks the state again on the server.
    /// </summary>
    private void OnInteract(Interactive.Event e, ushort itemDataId, uint itemId)
    {
        if (e == Interactive.Event.UseDown)
        {
            InteractServerRpc();
        }
        else if (e == Interactive.Event.UseHold)
        {
            if (dialogState.Value == (byte)State.Idle || dialogState.Value == (byte)State.FirstDialog) SkipDialogServerRpc();
        }
    }

    /// <summary>
    /// RequireOwnership is false so that any client can talk to the NPC. The sender becomes
    /// _currentPlayer, and player-spoken lines are voiced as that player.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    void InteractServerRpc(ServerRpcParams serverRpcParams = default)
    {
        var clientId = serverRpcParams.Receive.SenderClientId;

        var questDialog = questDialogs[questState.Value];

        _currentPlayer = PlayerManager.Instance.players[clientId];
        
        // Returning to a stage that was already handed out: first try to collect the required
        // items, then see whether the quest chain can move on.
        if (dialogState.Value == (byte)State.QuestGiven || dialogState.Value == (byte)State.RepeatDialog)
        {
            Game.Instance.InvokeGameEvent(GameEvent.QuestGiverReturn, id);

            // take items
            if (questDialog.takeItems.Count > 0)
            {
                if (_debugLog) Debug.Log(string.Format("QuestGiver.InteractServerRpc 1 Giving items to the NPC {0}", questDialog.takeItems.Count));
            
                if(ContainerManager.Instance.GetPlayerContainer(clientId, out ContainerNet container))
                {
                    // All-or-nothing: nothing is removed unless the container holds every listed
                    // amount.
                    var takeListReady = true;
                    foreach (var item in questDialog.takeItems)
                    {
                        if (container.GetItemAmount(item.Key.id) < item.Value) takeListReady = false;
                    }

                    if (takeListReady)
                    {
                        foreach (var item in questDialog.takeItems)
                        {
                            container.RemoveAmount(item.Key.id, item.Value);
                            Game.Instance.InvokeGameEvent(GameEvent.ItemGive, item.Key.id, item.Value);
                        }
                    }
                }
                else
                {
                    Debug.Log(string.Format("QuestGiver.InteractServerRpc GetPlayerContainer clientId={0}", clientId));
                }
            }
        
            // With FirstDialog as the argument, an advanced stage lands in FirstDialog, and
            // OnQuestState has just cleared lineState to 0. The FirstDialog branch below then
            // calls GoFirstDialog, which raises lineState to 1 and shows the new stage's first
            // line, unless the rate limit below returns first.
            if (CheckQuestState(State.FirstDialog))
            {
                QuestManager.Instance.StartQuest(continueTalkQuestData.id, false);
            }
        }
        
        // Re-read because CheckQuestState may have changed questState.
        questDialog = questDialogs[questState.Value];
        
        // Rate limit after a line advance. With a line advanced at t=5.0, a press at 5.6 is
        // ignored and a press at 6.1 is handled. Only line advances set _dialogLineShowTimeStart.
        if (Time.time - _dialogLineShowTimeStart < _dialogLineShowTimeLength) return;
        
        if (dialogState.Value == (byte)State.Idle)
        {
            if (questDialog.firstDialog.Length > 0)
            {
                SetState(State.FirstDialog);
                // A missing or out-of-range line starts at 1. Otherwise the stored line is
                // resumed. Assigning an unchanged value to a NetworkVariable raises no
                // OnValueChanged, so it is set to 0 first, which clears the display, and then back
                // to the stored value, which re-broadcasts it.
                if (lineState.Value == 0 || lineState.Value > questDialog.firstDialog.Length)
                {
                    lineState.Value = 1;
                }
                else
                {
                    var val = lineState.Value;
                    lineState.Value = 0;
                    lineState.Value = val;
                }
            }
            else
            {
                SetState(State.RepeatDialog);
                if (lineState.Value == 0 || lineState.Value > questDialog.repeatDialog.Length)
                {
                    lineState.Value = 1;
                }
                else
                {
                    var val = lineState.Value;
                    lineState.Value = 0;
                    lineState.Value = val;
                }
            }
        }
        else if (dialogState.Value == (byte)State.FirstDialog)
        {
            GoFirstDialog(clientId);
        }
        else if (dialogState.Value == (byte)State.QuestGiven)
        {
            // Asking again after the quest was given plays the repeat lines, resuming or starting
            // at 1 in the same way as the Idle branch.
            SetState(State.RepeatDialog);
            if (lineState.Value == 0 || lineState.Value > questDialog.repeatDialog.Length)
            {
                lineState.Value = 1;
            }
            else
            {
                var val = lineState.Value;
                lineState.Value = 0;
                lineState.Value = val;
            }
        }
        else if (dialogState.Value == (byte)State.RepeatDialog)
        {
            // Each press moves one repeat line forward. Past the last line it restarts at 1, and
            // the 0 step makes the change fire even when lineState is already 1.
            if (lineState.Value < questDialog.repeatDialog.Length)
            {
                lineState.Value++;
                _dialogLineShowed = lineState.Value;
                _dialogLineShowTimeStart = Time.time;
            }
            else
            {
                lineState.Value = 0;
                lineState.Value = 1;
            }
        }
    }

    

    /// <summary>
    /// Any stage change restarts the dialog from scratch. Because it fires on assignment,
    /// CheckQuestState must set dialogState only after incrementing questState.
    /// </summary>
    void OnQuestState(byte p, byte n)
    {
        if (_debugLog) Debug.Log(string.Format("QuestGiver.OnQuestState {0}", n));
        if (IsServer && p != n)
        {
            dialogState.Value = 0;
            lineState.Value = 0;
        }
    }

    private void OnDialogState(byte prvState, byte state)
    {
        if (_debugLog) Debug.Log(string.Format("QuestGiver.OnDialogState {0}", state));
    }

    /// <summary>
    /// Server-only. Sends the line for lineState to all clients and restarts the auto-advance
    /// timer. A value of 0 just clears the text on clients.
    /// </summary>
    void OnLineState(byte pl, byte nl)
    {
        if (!IsServer) return;
        
        if (_debugLog) Debug.Log(string.Format("QuestGiver.OnLineState QS={0}, LS={1}", questState.Value, nl));

        if (nl == 0)
        {
            BroadcastClientRpc("", 0f, Color.white, 0);
            return;
        }

        // hello is the fallback when the phase has no line array, for example Idle or QuestGiven.
        var dialogLine = questDialogs[questState.Value].hello;
        if (dialogState.Value == (byte)State.FirstDialog) dialogLine = questDialogs[questState.Value].firstDialog[nl - 1];
        else if (dialogState.Value == (byte)State.RepeatDialog) dialogLine = questDialogs[questState.Value].repeatDialog[nl - 1];


        var color = dialogLine.speaker == DialogLine.Speaker.NPC ? _npcColor : Color.white;

        int speaker = -1;
        byte body = 0;
        // A player-spoken line is voiced by the last interacting player if that player is still
        // within speakRange.y, otherwise by the nearest player. A body value of 0 selects soundId,
        // and any other value selects femaleSoundId.
        if (dialogLine.speaker == DialogLine.Speaker.Player)
        {
            if (Vector3.Distance(_currentPlayer.transform.position, transform.position) < speakRange.y)
            {
                speaker = (int)_currentPlayer.OwnerClientId;
                body = Master.Instance.clientBodies[_currentPlayer.OwnerClientId];
            }
            else
            {
                speaker = (int)nearestPlayer.OwnerClientId;
                body = Master.Instance.clientBodies[nearestPlayer.OwnerClientId];
            }
        }
        
        BroadcastClientRpc(dialogLine.text, dialogLine.time, color, body == 0 ? dialogLine.soundId : dialogLine.femaleSoundId, speaker);

        // A new line replaces any pending timer, so only the latest line can trigger the next
        // advance.
        if (inDialog) StopCoroutine(dialogCoroutine);
        inDialog = false;
        dialogCoroutine = StartCoroutine(ContinueDialogC(dialogLine.time));
    }

    /// <summary>
    /// Waits for the line's duration, then advances only if a player is still within speakRange.y
    /// and lineState was not changed meanwhile by a press. After the last repeat line it returns to
    /// QuestGiven without clearing lineState.
    /// </summary>
    IEnumerator ContinueDialogC(float t)
    {
        inDialog = true;
        var curLine = lineState.Value;
        yield return new WaitForSeconds(t);
        if (IsPlayersAround() && curLine == lineState.Value)
        {
            if (dialogState.Value == (byte)State.FirstDialog)
            {
                GoFirstDialog();
            }
            else if (dialogState.Value == (byte)State.RepeatDialog)
            {
                if (lineState.Value < questDialogs[questState.Value].repeatDialog.Length)
                {
                    lineState.Value++;
                    _dialogLineShowed = lineState.Value;
                    _dialogLineShowTimeStart = Time.time;
                }
                else
                {
                    SetState(State.QuestGiven);
                }
            }
        }

        inDialog = false;
    }

    /// <summary>
    /// Runs on every client. Text appears only for a spawned local player within speakRange.y,
    /// while the voice, if any, plays for everyone as a positional sound.
    /// </summary>
    [ClientRpc]
    void BroadcastClientRpc( string text, float time, Color color, ushort soundId = 0, int speaker = -1 ) 
    {
        if (_debugLog) Debug.Log(string.Format("QuestGiver.BroadcastClientRpc text={0}, time={1}, soundId={2}, speaker={3}", text, time, soundId, speaker));
        
        if (!PlayerManager.Instance.isLocalPlayerSpawned) return;
        if (Vector3.Distance(PlayerInventory.Instance.transform.position, transform.position) < speakRange.y)
        {
            PlayerInventory.Instance.SetDialogLine(text, time, color);
        }

        onTalk?.Invoke(nearestPlayer.OwnerClientId);
        
        if (_useSound && soundId > 0) PlaySound(soundId, speaker);
    }

    private void PlaySound(ushort soundId, int speaker)
    {
        // Cuts off the previous voice immediately so that two lines never overlap. An unknown
        // soundId still stops it and plays nothing.
        _soundEventInstance.getPlaybackState(out var state);
        if (state != PLAYBACK_STATE.STOPPED) _soundEventInstance.stop(STOP_MODE.IMMEDIATE);

        if (SoundManager.Instance.TryGetEventRef((SoundEvent) soundId, out var soundRef))
        {
            _soundEventInstance = RuntimeManager.CreateInstance(soundRef);
            RuntimeManager.AttachInstanceToGameObject(_soundEventInstance, GetVoiceEmitterTransform(speaker));
            _soundEventInstance.start();
            // Releasing right after start lets FMOD destroy the instance once playback ends. The
            // handle is only used again to query and stop it.
            _soundEventInstance.release();
        }
    }
    
    /// <summary>
    /// The NPC's -1 speaker casts to ulong.MaxValue, so unless a player is registered under that id
    /// the NPC's own emitter is used.
    /// </summary>
    private Transform GetVoiceEmitterTransform(int speaker)
    {
        if (PlayerManager.Instance.players.ContainsKey((ulong) speaker)) return PlayerManager.Instance.players[(ulong) speaker].voiceEmitterTransform;
        return voiceEmitterTransform;
    }

    /// <summary>
    /// Moves questState forward through consecutive stages whose conditions both hold, where a null
    /// condition counts as met. It stops at the first unmet stage or at the last stage, which is
    /// never left. Example: if stage 0 has no conditions and stage 1 needs an uncompleted quest,
    /// index 0 goes to 1 and stops, and the method returns true. It returns false when nothing
    /// moved or the index is out of range.
    /// </summary>
    bool CheckQuestState(State s = State.Idle)
    {
        if (_debugLog) Debug.Log(string.Format("QuestGiver.CheckQuestState {0}", questState.Value));

        var res = false;
        if (questState.Value >= questDialogs.Length) return res;

        var dialog = questDialogs[questState.Value];

        var isNecessaryCompleteQuestCondition = dialog.necessaryCompleteQuest == null ||
                                                (dialog.necessaryCompleteQuest != null &&
                                                 QuestManager.Instance.completedQuests.Contains(dialog
                                                     .necessaryCompleteQuest.id));
        var isNecessaryActiveQuestCondition = dialog.necessaryActiveQuest == null ||
                                              (dialog.necessaryActiveQuest != null &&
                                               QuestManager.Instance.activeQuests.Contains(dialog.necessaryActiveQuest
                                                   .id));
        while (isNecessaryCompleteQuestCondition & isNecessaryActiveQuestCondition &&
               questState.Value < questDialogs.Length - 1)
        {
            questState.Value++;
            dialog = questDialogs[questState.Value];

            // Written after the increment, because OnQuestState has just reset dialogState to 0.
            dialogState.Value = (byte)s;
            res = true;

            isNecessaryCompleteQuestCondition = dialog.necessaryCompleteQuest == null ||
                                                (dialog.necessaryCompleteQuest != null &&
                                                 QuestManager.Instance.completedQuests.Contains(
                                                     dialog.necessaryCompleteQuest.id));
            isNecessaryActiveQuestCondition = dialog.necessaryActiveQuest == null ||
                                              (dialog.necessaryActiveQuest != null &&
                                               QuestManager.Instance.activeQuests.Contains(
                                                   dialog.necessaryActiveQuest.id));
        }

        if (_debugLog) Debug.Log(string.Format("- {0}", questState.Value));

        return res;
    }

    private void GoFirstDialog(ulong clientId = ulong.MaxValue)
    {
        // With no interacting client given (the dialog going on by itself), the nearest player
        // gets the items.
        if (clientId == ulong.MaxValue) clientId = nearestPlayer != null ? nearestPlayer.OwnerClientId : 0;
        
        // ContinueDialogC calls this without checking the phase, so the guard is needed there.
        if (dialogState.Value != (byte)State.FirstDialog) return;
        
        var dialog = questDialogs[questState.Value];
        
        if (_debugLog) Debug.Log(string.Format("QuestGiver.GoFirstDialog QS={0}, LS={1}", questState.Value, lineState.Value));

        // Shows the next first-dialog line. After the last one, lineState goes to 0, which clears
        // the display, and the stage's rewards are handed out once.
        if (lineState.Value < dialog.firstDialog.Length)
        {
            lineState.Value++;
            _dialogLineShowed = lineState.Value;
            _dialogLineShowTimeStart = Time.time;
        }
        else
        {
            lineState.Value = 0;

            if (dialog.giveItems.Count > 0)
            {
                if (ContainerManager.Instance.GetPlayerContainer(clientId, out ContainerNet container))
                {
                    foreach (var item in dialog.giveItems)
                    {
                        if (_debugLog)
                            Debug.Log(string.Format("QuestGiver Giving item={0}, amount={1}", item.Key.name,
                                item.Value));

                        // Splits the amount into stacks no larger than maxStack, so 25 with a
                        // maxStack of 10 gives stacks of 10, 10 and 5.
                        for (ushort left=item.Value; left > 0; )
                        {
                            var newItem = new Item(item.Key);
                            ushort amount = left <= item.Key.maxStack ? left : item.Key.maxStack;
                            newItem.amount = amount;
                            container.AddNewItem(newItem, PlayerManager.Instance.GetPlayerDropPos(clientId));
                            left -= amount;
                        }
                    }
                }
                else
                {
                    Debug.Log(string.Format("QuestGiver.GoFirstDialog GetPlayerContainer clientId={0}", clientId));
                }
            }
            
            // Give items to all
            if (dialog.giveToAllItems.Count > 0)
            {
                // Every registered player gets their own copy of each item in giveToAllItems.
                foreach(var clientID in PlayerManager.Instance.players.Keys)
                {
                    if (ContainerManager.Instance.GetPlayerContainer(clientID, out ContainerNet container))
                    {
                        foreach (var item in dialog.giveToAllItems)
                        {
                            if (_debugLog)
                                Debug.Log(string.Format("- giving to all item={0}, amount={1}", item.Key.name, item.Value));

                            for (ushort left=item.Value; left > 0; )
                            {
                                var newItem = new Item(item.Key);
                                ushort amount = left <= item.Key.maxStack ? left : item.Key.maxStack;
                                newItem.amount = amount;
                                container.AddNewItem(newItem, PlayerManager.Instance.GetPlayerDropPos(clientID));
                                left -= amount;
                            }
                        }
                    }
                    else
                    {
                        Debug.Log(string.Format("QuestGiver.GoFirstDialog GetPlayerContainer clientId={0}", clientId));
                    }
                }
            }

            if (dialog.giveMoney > 0)
            {
                GameStatus.Instance.AddMoney(dialog.giveMoney);
            }
            
            Game.Instance.InvokeGameEvent(GameEvent.QuestGiverTalk, id);

            if (dialog.startQuest != null)
            {
                QuestManager.Instance.StartQuest(dialog.startQuest.id);
                // The quest is started on the server now. The nearby clients' current quest is set
                // half a second later.
                StartCoroutine(SetCurrentQuestC(dialog.startQuest.id));
            }

            // QuestGiven makes later presses go through the take-items and stage-advance path in
            // InteractServerRpc.
            SetState(State.QuestGiven);
        }
    }

    IEnumerator SetCurrentQuestC(ushort questId)
    {
        yield return new WaitForSeconds(0.5f);

        SetCurrentQuestClientRpc(questId);
    }
    
    
    /// <summary>
    /// Each client switches its current quest only if its local player is within speakRange.y.
    /// </summary>
    [ClientRpc]
    void SetCurrentQuestClientRpc(ushort questId)
    {
        if (_debugLog) Debug.Log(string.Format("QuestGiver.SetCurrentQuestClientRpc questId={0}", questId));
        if (!PlayerManager.Instance.isLocalPlayerSpawned) return;
        if (Vector3.Distance(PlayerInventory.Instance.transform.position, transform.position) < speakRange.y)
        {
            QuestManager.Instance.SetCurrentQuest(questId, false);
        }
    }

    /// <summary>
    /// Gives the same rewards and quest start as finishing the first dialog through GoFirstDialog,
    /// but shows none of the lines. The state check is repeated because the client's check used its
    /// synced copy.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    void SkipDialogServerRpc(ServerRpcParams serverRpcParams = default)
    {
        var clientId = serverRpcParams.Receive.SenderClientId;
        
        if (dialogState.Value != (byte)State.Idle && dialogState.Value != (byte)State.FirstDialog) return;
        
        var dialog = questDialogs[questState.Value];

        if (_debugLog) Debug.Log(string.Format("QuestGiver.SkipDialogServerRpc QS={0}, giveItemsCount={1}", questState.Value, dialog.giveItems.Count));
        
        if (dialog.giveItems.Count > 0)
        {
            if (ContainerManager.Instance.GetPlayerContainer(clientId, out ContainerNet container))
            {
                foreach (var item in dialog.giveItems)
                {
                    if (_debugLog)
                        Debug.Log(string.Format("- giving item={0}, amount={1}", item.Key.name,
                            item.Value));

                    for (ushort left=item.Value; left > 0; )
                    {
                        var newItem = new Item(item.Key);
                        ushort amount = left <= item.Key.maxStack ? left : item.Key.maxStack;
                        newItem.amount = amount;
                        container.AddNewItem(newItem, PlayerManager.Instance.GetPlayerDropPos(clientId));
                        left -= amount;
                    }
                }
            }
            else
            {
                Debug.Log(string.Format("QuestGiver.SkipDialogServerRpc GetPlayerContainer clientId={0}", clientId));
            }
        }
            
        // Give items to all
        if (dialog.giveToAllItems.Count > 0)
        {
            foreach(var clientID in PlayerManager.Instance.players.Keys)
            {
                if (ContainerManager.Instance.GetPlayerContainer(clientID, out ContainerNet container))
                {
                    foreach (var item in dialog.giveToAllItems)
                    {
                        if (_debugLog)
                            Debug.Log(string.Format("- giving to all item={0}, amount={1}", item.Key.name, item.Value));

                        for (ushort left=item.Value; left > 0; )
                        {
                            var newItem = new Item(item.Key);
                            ushort amount = left <= item.Key.maxStack ? left : item.Key.maxStack;
                            newItem.amount = amount;
                            container.AddNewItem(newItem, PlayerManager.Instance.GetPlayerDropPos(clientID));
                            left -= amount;
                        }
                    }
                }
                else
                {
                    Debug.Log(string.Format("QuestGiver.SkipDialogServerRpc GetPlayerContainer clientId={0}", clientId));
                }
            }
        }

        if (dialog.giveMoney > 0)
        {
            GameStatus.Instance.AddMoney(dialog.giveMoney);
        }
        
        Game.Instance.InvokeGameEvent(GameEvent.QuestGiverTalk, id);
        
        if (dialog.startQuest != null)
        {
            QuestManager.Instance.StartQuest(dialog.startQuest.id);
            StartCoroutine(SetCurrentQuestC(dialog.startQuest.id));
        }

        SetState(State.QuestGiven);
    }
}
