/*
 * A fishing rod held in first person runs a full cast, wait and reel cycle. Pressing fire while
 * the idle animation plays starts a throw. An animation event from animListener then calls
 * CastFishingRod, which spawns the float and launches it. The float calls back into the rod and
 * its spot once it lands. Outside code calls StartPullOutFishMinigame, after which FishingUI hold
 * time pulls the float toward the player. The UI's pull-out or broke event ends the cycle.
 * PullOutFishingRod is the single teardown used by every exit: fire, Esc, distance, disable, catch
 * and break. It is written so that calling it again does no harm.
 */
using DG.Tweening;
using UnityEngine;
using System;
using System.Collections.Generic;

public class FishingRodTool : MonoBehaviour
{
    public enum FishingState
    {
        None,
        FloatRelised,
        WaitingForFishBite,
        FishPullOut
    }

    public FishingState state;
    public FishingSpot lastFishingSpot;
    
    [SerializeField] private ItemData toolData;
    [SerializeField] private float maxFloatDistance;
    [SerializeField] private float forwardThrowForce;
    [SerializeField] private float upThrowForce;
    [SerializeField] private FishingFloat floatPrefab;
    [SerializeField] private Transform fishingRodTip;
    [SerializeField] private AnimListener animListener;
    [SerializeField] private Animator fpAnimator;
    
    private PlayerNet localPlayerNet;
    private FishingFloat lastFloatObject;
    private bool canInvokeThrow = true;

    [SerializeField] private LineRenderer lineRenderer;
    /// <summary>
    /// Index 0 is the rod tip and index 1 is the float tip. Index 1 stays null while no float is
    /// out.
    /// </summary>
    private List<Transform> lineRendererPoints = new List<Transform>(2);

    public Action<FishingRodTool> OnRodPullOut;
    private Vector3 startFloatObjectPos;
    /// <summary>
    /// These fields are used by HandleFishOutAnimation to notice when the hold time changes
    /// direction.
    /// </summary>
    private float lastNormalizedValue;
    private bool isPositiveDirection;

    /// <summary>
    /// This is captured in OnEnable so the tool that gets damaged is the item that was selected
    /// when the rod came out.
    /// </summary>
    private uint inventoryItemId;

    private FMOD.Studio.EventInstance _fishingEventInstance;
    private bool _isFishing;
    
    private void Awake()
    {
        // The player network component is taken from the object that carries PlayerInventory. It
        // is used to send throw and pull-out animation events to the server.
        localPlayerNet = PlayerInventory.Instance.GetComponent<PlayerNet>();

        lineRendererPoints.Add(fishingRodTip);
        lineRendererPoints.Add(null); //float

        // Every animation event from the listener casts, whatever its name, so the throw animation
        // should raise only one.
        animListener.onAnim += OnAnim;
    }

    private void OnDestroy()
    {
        animListener.onAnim -= OnAnim;
    }

    private void OnAnim(string anim)
    {
        CastFishingRod();
    }
    
    private void OnEnable() => inventoryItemId = PlayerInventory.Instance.selectedItemId;

    private void Update()
    {
        // Every frame runs the reel animation, fire input, Esc handling and line drawing. It then
        // reels in if the float has drifted maxFloatDistance or farther from the rod.
        HandleFishOutAnimation();
        HandlePlayerMouseDownInput();
        PullOutOnEsc();
        DrawFishingLine();

        if (lastFloatObject != null && Vector3.Distance(
                transform.position,
                lastFloatObject.transform.position) >= maxFloatDistance)
        {
            PullOutFishingRod();
        }
    }

    private void HandlePlayerMouseDownInput()
    {
        // Fire reels in when a float is already out. Otherwise it throws, but only while layer 0
        // is in the idle state and no throw is waiting for its animation event.
        if (PlayerInput.Instance.GetFireInputDown())
        {
            if (lastFloatObject != null)
            {
                if (FishingUI.Instance != null) FishingUI.Instance.CloseScreen();
                PullOutFishingRod();
                return;
            }

            if (fpAnimator.GetCurrentAnimatorStateInfo(0).IsName("Fishing Rod Fp Idle"))
            {
                if (canInvokeThrow)
                {
                    state = FishingState.FloatRelised;
                    // This blocks repeated throws until CastFishingRod or OnDisable sets it back
                    // to true.
                    canInvokeThrow = false;
                    localPlayerNet.OnAnimEventServerRpc(PlayerNet.AnimEvent.FishingRodThrow);
                    fpAnimator.SetTrigger("Throw");
                    
                    SoundManager.Instance.Play(SoundEvent.FishingRodWhoosh, transform.position);
                }
            }
        }
    }

    private void DrawFishingLine()
    {
        // The line is drawn only when both ends exist, so nothing is set on the renderer after the
        // float is gone.
        if (lastFloatObject != null && lineRendererPoints[1] != null)
        {
            for (int i = 0; i < lineRendererPoints.Count; i++)
            {
                lineRenderer.SetPosition(i, lineRendererPoints[i].position);
            }
        }
    }

    private void PullOutOnEsc()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && lastFloatObject != null)
        {
            // Esc is ignored while the state is None, even if a float object still exists.
            if (state == FishingState.None) return;
            if (FishingUI.Instance != null) FishingUI.Instance.CloseScreen();

            PullOutFishingRod();
        }
    }

    private void HandleFishOutAnimation()
    {
        if (state == FishingState.FishPullOut)
        {
            if (lastFloatObject != null)
            {
                // Dividing by 10 gives the animator's Blend value. For example, a HoldTime of 5
                // gives 0.5.
                float normalizedHoldTime = FishingUI.Instance.HoldTime / 10;

                fpAnimator.SetFloat("Blend", normalizedHoldTime);

                Vector3 noramlizedPos = new Vector3(0, lastFloatObject.transform.position.y, 0);
                // A new DOMove starts only when the hold time changes direction, not on every
                // frame. This applies when it drops after rising.
                if (isPositiveDirection && normalizedHoldTime < lastNormalizedValue)
                {
                    // Lerp with t = 0 returns startFloatObjectPos, so a falling hold time sends
                    // the float back to where the minigame began.
                    noramlizedPos = Vector3.Lerp(startFloatObjectPos, PlayerInventory.Instance.transform.position, 0);
                    lastFloatObject.transform.DOMove(noramlizedPos, 15).SetLink(lastFloatObject.gameObject);

                    isPositiveDirection = false;
                }

                // The direction flag starts false, so the first rise in hold time sends the float
                // toward the player.
                if (!isPositiveDirection && normalizedHoldTime > lastNormalizedValue)
                {
                    // With t = 0.8, a float starting at (0,0,10) and a player at (0,0,0) give a
                    // target of (0,0,2). Each move takes 15 seconds.
                    noramlizedPos = Vector3.Lerp(startFloatObjectPos, PlayerInventory.Instance.transform.position, 0.8f);
                    lastFloatObject.transform.DOMove(noramlizedPos, 15).SetLink(lastFloatObject.gameObject);
                    isPositiveDirection = true;
                }

                lastNormalizedValue = normalizedHoldTime;
            }
        }
    }

    public void CastFishingRod()
    {
        // The throw animation has finished, so fire may start another throw after this one.
        canInvokeThrow = true;
        lastFloatObject = Instantiate(floatPrefab, fishingRodTip.position, Quaternion.Euler(0, 0, 0));
        Rigidbody floatRB = lastFloatObject.GetComponent<Rigidbody>();

        // The launch impulse follows the camera. For example, a forward of (0,0,1), a
        // forwardThrowForce of 10 and an upThrowForce of 5 give (0,5,10).
        Vector3 throwFloatVector = PlayerMovement.Instance.mainCamera.transform.forward * forwardThrowForce + Vector3.up * upThrowForce;
        lastFloatObject.fishingRod = this;
        floatRB.AddForce(throwFloatVector, ForceMode.Impulse);
        // The line is attached to the new float so DrawFishingLine can start drawing it.
        lineRendererPoints[1] = lastFloatObject.tip;
        lineRenderer.positionCount = 2;
    }

    public void PullOutFishingRod()
    {
        // Blend eases back to 0 over one second, so the arm leaves its reeling pose smoothly.
        DOTween.To(() => fpAnimator.GetFloat("Blend"), x => fpAnimator.SetFloat("Blend", x), 0, 1)
            .SetLink(this.gameObject);
        OnRodPullOut?.Invoke(this);
        // Unsubscribing first means a later FishingUI event cannot run the catch or break handlers
        // again for this cast.
        UnsubscribeFishingEvents();
        
        fpAnimator.SetTrigger("Pull Out");
        // lastFishingSpot is not cleared here, so OnFishPullOut can still read it after this call.
        DestroyLastFloat();
        state = FishingState.None;
        localPlayerNet.OnAnimEventServerRpc(PlayerNet.AnimEvent.FishingRodPullOut);
        // The fishing sound is stopped only if StartPullOutFishMinigame actually started it.
        if (_isFishing)
        {
            _fishingEventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _isFishing = false;
        }
    }

    private void DestroyLastFloat()
    {
        // Because of this check, calling the method again after the float is gone does nothing.
        if (lastFloatObject != null)
        {
            Destroy(lastFloatObject.gameObject);
            
            lineRendererPoints[1] = null;
            lineRenderer.positionCount = 0;
        }
    }

    public void StartPullOutFishMinigame()
    {
        // The float's current position becomes the start point for the reel movement in
        // HandleFishOutAnimation.
        startFloatObjectPos = lastFloatObject.transform.position;
        state = FishingState.FishPullOut;
        PlayerInventory.Instance.SetState(PlayerInventory.State.Fishing);
        FishingUI.Instance.OnFishPullOut += OnFishPullOut;
        FishingUI.Instance.OnFishBroke += OnFishBroke;
        // The flag records that the sound started, so PullOutFishingRod and OnDisable stop it only
        // then.
        if (SoundManager.Instance.Play(SoundEvent.FishingRodFishing, transform, out var eInstance))
        {
            _fishingEventInstance = eInstance;
            _isFishing = true;
        }
    }

    private void OnFishBroke()
    {
        PullOutFishingRod();
        // A broken line still damages the tool, as a catch does.
        ItemManager.Instance.DamageToolServerRpc(inventoryItemId);
        SoundManager.Instance.Play(SoundEvent.FishingRodFail,transform.position);
    }

    public void OnFishPullOut()
    {
        PullOutFishingRod();
        // The spot's own difficulty value is passed when taking the fish.
        lastFishingSpot.TakeFishServerRpc(lastFishingSpot.difficulty);
        if (PlayerInventory.Instance.inventory.GetItemById(PlayerInventory.Instance.selectedItemId, out var itemInHand))
        {
            // If this catch's damage will use up the remaining durability, the breaking sound
            // plays both locally and through the server.
            if (itemInHand.durability <= toolData.durabilityPerHit)
            {
                SoundManager.Instance.Play(SoundEvent.FishingRodBreaking, transform.position);
                SoundManager.Instance.PlayServerRpc(SoundEvent.FishingRodBreaking, transform.position);
            }
        }

        // The damaged item is the one captured in OnEnable, not the slot selected now.
        ItemManager.Instance.DamageToolServerRpc(inventoryItemId);
        SoundManager.Instance.Play(SoundEvent.FishingRodCatch, transform.position);
    }

    private void UnsubscribeFishingEvents()
    {
        if (FishingUI.Instance == null) return;
        FishingUI.Instance.OnFishPullOut -= OnFishPullOut;
        FishingUI.Instance.OnFishBroke -= OnFishBroke;
    }

    private void OnDisable()
    {
        // A throw whose animation event never arrives would otherwise leave throwing blocked the
        // next time the rod is enabled.
        canInvokeThrow = true;
        
        if (state != FishingState.None)
        {
            PullOutFishingRod();
        }

        // These steps repeat what PullOutFishingRod does, so they also cover the case where the
        // state was already None.
        UnsubscribeFishingEvents();
        if (_isFishing)
        {
            _fishingEventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _isFishing = false;
        }
    }
}
