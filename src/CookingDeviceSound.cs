/*
 * Turns a cooking device's state changes and interactions into FMOD sounds. A looping cooking
 * sound starts when the state becomes Cooking and fades out on Ready or on any state other than
 * Loading. The _isCookingSoundEventPlaying flag keeps the loop from starting twice. Handlers are
 * attached in Awake and Start and removed in OnDestroy.
 */
using FMOD.Studio;
using Unity.Netcode;
using UnityEngine;

public class CookingDeviceSound : MonoBehaviour
{
    [SerializeField] private CookingDevice _cookingDevice;
    [SerializeField] private SoundEvent _cookingSoundEvent;
    /// <summary>
    /// Read once in Awake, so later changes to the DebugLog switches have no effect on this
    /// component.
    /// </summary>
    private bool _debugLog;
    private EventInstance _eventInstance;
    /// <summary>
    /// True from a successful start of the loop until the next stop, so the held _eventInstance is
    /// the one to stop.
    /// </summary>
    private bool _isCookingSoundEventPlaying;

    private void Awake()
    {
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.soundManager);
        _cookingDevice.interactive.onInteract += Interact;
    }

    private void Start()
    {
        _cookingDevice.state.OnValueChanged += OnState;
    }

    private void OnDestroy()
    {
        _cookingDevice.state.OnValueChanged -= OnState;
        _cookingDevice.interactive.onInteract -= Interact;
    }

    private void OnState(byte previousvalue, byte newvalue)
    {
        if (_debugLog)
        Debug.Log($"CookingDeviceSound.OnState {previousvalue}, {newvalue}");
        switch (newvalue)
        {
            // start work
            case (int) CookingDevice.State.Cooking:
                // The flag check stops a repeated Cooking value from layering a second loop. The
                // instance is started only when Play reports success through its bool result.
                if (!_isCookingSoundEventPlaying && 
                    SoundManager.Instance.Play(_cookingSoundEvent, transform, out _eventInstance, "", 0))
                {
                    _eventInstance.start();
                    // Released right after start so FMOD frees the instance once it stops, while
                    // the handle stays usable for the later stop call.
                    _eventInstance.release();
                    _isCookingSoundEventPlaying = true;
                }

                break;
            // start blink
            case (int) CookingDevice.State.Ready:
                if (_isCookingSoundEventPlaying)
                {
                    _eventInstance.stop(STOP_MODE.ALLOWFADEOUT);
                    _isCookingSoundEventPlaying = false;
                }

                SoundManager.Instance.Play(SoundEvent.CookReady, transform.position);
                break;
            // a finished stage (loading the next one) lets off steam
            case (int) CookingDevice.State.Loading:
                // Stage 0 is the first load, so steam only plays when a finished stage hands over
                // to the next; the loop is left untouched in this state.
                if (_cookingDevice.cookingStage.Value > 0)
                    SoundManager.Instance.Play(SoundEvent.CookingDevice_Under_Steam, transform.position);
                break;
            default:
                // Any other state ends the loop with a fade rather than a cut.
                if (_isCookingSoundEventPlaying)
                {
                    _eventInstance.stop(STOP_MODE.ALLOWFADEOUT);
                    _isCookingSoundEventPlaying = false;
                }

                break;
        }
    }

    /// <summary>
    /// Only Ready with UseDown and items left makes a sound. If the recipe needs a clean container
    /// and the local player's inventory holds none, it returns before playing anything.
    /// </summary>
    public void Interact(Interactive.Event e, ushort itemDataId, uint itemId)
    {
        switch (_cookingDevice.state.Value)
        {
            case (int) CookingDevice.State.Cooking:
                break;
            case (int) CookingDevice.State.Ready:
                if (e == Interactive.Event.UseDown && _cookingDevice.itemAmount.Value > 0)
                {
                    var recipe = RecipeManager.Instance.GetRecipeDataById(_cookingDevice.currentRecipeId.Value);
                    if (recipe.itemData.containerClean != null)
                        if (PlayerInventory.Instance.inventory.GetItemAmount(recipe.itemData.containerClean.id) == 0)
                            return;
                    SoundManager.Instance.Play(SoundEvent.CookingDevice_ContainerRemove, transform.position);
                }

                break;
            case (int) CookingDevice.State.Loading:
                break;
        }
    }
}
