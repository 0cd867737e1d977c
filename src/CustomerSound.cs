/*
 * Produces a customer's sounds through FMOD and SoundManager: a looping voice for the waiting,
 * eating and drunk states, footsteps from animation events, one-shot greetings and complaints, and
 * a broom hit. At most one loop instance is held in _loopEventInstance, tracked by _isLoopPlaying;
 * OnState fades it out and replaces it on each state change unless the drunk flag keeps the drunk
 * loop going. Voice lines start on the server from the customer's sound events and go to every
 * client by RPC, and each instance picks male or female variants from _isMale, which follows
 * humanTypeIndex changes.
 */
using FMODUnity;
using Unity.Netcode;
using UnityEngine;

public partial class CustomerSound : NetworkBehaviour
{
    private Customer _customer;
    private CustomerSkins _customerSkins;
    private Interactive _interactive;

    /// <summary>
    /// Defaults to false, so female variants are used until a humanTypeIndex change has been seen.
    /// </summary>
    private bool _isMale;

    [SerializeField] private AnimListener _maleAnimListener;
    [SerializeField] private AnimListener _femaleAnimListener;
    [SerializeField] private Transform _maleMouthTransform;
    [SerializeField] private Transform _femaleMouthTransform;

    [SerializeField] private EventReference _footstepEventRef;
    [SerializeField] private string _stepSurfaceParamName = "surface";

    [SerializeField] private EventReference _mWaitingLoopEventReference;
    [SerializeField] private EventReference _mEatingLoopEventReference;
    [SerializeField] private EventReference _mDrunkLoopEventReference;

    [SerializeField] private EventReference _fWaitingLoopEventReference;
    [SerializeField] private EventReference _fEatingLoopEventReference;
    [SerializeField] private EventReference _fDrunkLoopEventReference;

    private FMOD.Studio.EventInstance _loopEventInstance;
    private bool _isLoopPlaying;
    /// <summary>
    /// Once set, keeps the drunk loop alive across later state changes; only the Scream sound event
    /// clears it.
    /// </summary>
    private bool _isDrunk;

    private void Awake()
    {
        _customer = GetComponent<Customer>();
        _customerSkins = GetComponent<CustomerSkins>();
        _interactive = GetComponent<Interactive>();
        // These subscriptions are made in Awake but removed in OnNetworkDespawn.
        _maleAnimListener.onAnim += OnAnim;
        _femaleAnimListener.onAnim += OnAnim;
        _interactive.onInteractTool += OnInteractTool;
    }

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();

        // Only the server listens for the customer's sound events; clients hear them through
        // SayClientRpc.
        if (IsServer)
        {
            _customer.onSoundEvent += OnSoundEvent;
        }

        _customer.CurrentState.OnValueChanged += OnState;
        _customer.humanTypeIndex.OnValueChanged += OnHumanTypeIndexChanged;
    }

    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();

        _maleAnimListener.onAnim -= OnAnim;
        _femaleAnimListener.onAnim -= OnAnim;
        _interactive.onInteractTool -= OnInteractTool;

        if (IsServer)
        {
            _customer.onSoundEvent -= OnSoundEvent;
        }

        _customer.CurrentState.OnValueChanged -= OnState;
        _customer.humanTypeIndex.OnValueChanged -= OnHumanTypeIndexChanged;

        // Stops without fade because the customer is despawning; the instance was released at
        // start, so FMOD frees it once stopped.
        if (_isLoopPlaying)
        {
            _loopEventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            _isLoopPlaying = false;
        }
    }

    private void OnState(CustomerState previousvalue, CustomerState newvalue)
    {

        // A playing loop fades out on every state change unless drunk, so the !_isLoopPlaying
        // guards below in practice only block new loops while the drunk loop keeps playing.
        if (_isLoopPlaying && !_isDrunk)
        {
            _loopEventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            _isLoopPlaying = false;
        }

        if (newvalue == CustomerState.WaitingForOrder || newvalue == CustomerState.WaitingForOrderTake)
        {
            if (!_isLoopPlaying)
            {
                // Plays from the mouth of the active body; calling release right after start lets
                // FMOD free the instance once it is stopped, while the handle still serves for the
                // later stop.
                _loopEventInstance = RuntimeManager.CreateInstance(_isMale ? _mWaitingLoopEventReference : _fWaitingLoopEventReference);
                RuntimeManager.AttachInstanceToGameObject(_loopEventInstance, _isMale ? _maleMouthTransform : _femaleMouthTransform);
                _loopEventInstance.start();
                _loopEventInstance.release();
                _isLoopPlaying = true;
            }
        }
        else if (newvalue == CustomerState.Eating)
        {
            if (!_isLoopPlaying)
            {
                _loopEventInstance = RuntimeManager.CreateInstance(_isMale ? _mEatingLoopEventReference : _fEatingLoopEventReference);
                RuntimeManager.AttachInstanceToGameObject(_loopEventInstance, _isMale ? _maleMouthTransform : _femaleMouthTransform);
                _loopEventInstance.start();
                _loopEventInstance.release();
                _isLoopPlaying = true;
            }
        }
        else if (newvalue == CustomerState.DrunkSitting)
        {
            // Marks the drunk state, which the first block of each later call checks before
            // stopping the loop.
            _isDrunk = true;
            if (!_isLoopPlaying)
            {
                _loopEventInstance = RuntimeManager.CreateInstance(_isMale ? _mDrunkLoopEventReference : _fDrunkLoopEventReference);
                RuntimeManager.AttachInstanceToGameObject(_loopEventInstance, _isMale ? _maleMouthTransform : _femaleMouthTransform);
                _loopEventInstance.start();
                _loopEventInstance.release();
                _isLoopPlaying = true;
            }
        }
    }

    private void OnAnim(string animTrigger)
    {
        if (animTrigger == "Step")
        {
            // The surface type becomes the footstep event's surface parameter, so the step sound
            // follows the ground under the customer.
            byte surfaceType = (byte)SoundManager.Instance.GetGroundSurfaceType(transform.position);
            SoundManager.Instance.Play(SoundEvent.TPStep, transform, out _, _stepSurfaceParamName, surfaceType);
        }
    }

    private void OnHumanTypeIndexChanged(int previousvalue, int newvalue)
    {
        // Index 0 is male; the variable itself is read rather than newvalue, which carries the
        // same value.
        _isMale = _customer.humanTypeIndex.Value == 0;
    }

    private void OnSoundEvent(Customer.SoundEvent soundEvent)
    {
        // Maps each customer sound event to its male or female voice line; any other value sends
        // nothing.
        if (soundEvent == Customer.SoundEvent.Hello) SayClientRpc(_isMale ? SoundEvent.MaleCustomerHi : SoundEvent.FemaleCustomerHi);
        else if (soundEvent == Customer.SoundEvent.Thanks) SayClientRpc(_isMale ? SoundEvent.MaleCustomerThanks : SoundEvent.FemaleCustomerThanks);
        else if (soundEvent == Customer.SoundEvent.Goodbye) SayClientRpc(_isMale ? SoundEvent.MaleCustomerBye : SoundEvent.FemaleCustomerBye);
        else if (soundEvent == Customer.SoundEvent.RageQuit) SayClientRpc(_isMale ? SoundEvent.MaleCustomerAngry : SoundEvent.FemaleCustomerAngry);
        else if (soundEvent == Customer.SoundEvent.Scream) SayClientRpc(_isMale ? SoundEvent.MaleCustomerScream : SoundEvent.FemaleCustomerScream);

        if (soundEvent == Customer.SoundEvent.Scream)
        {
            // A scream cuts any loop, drunk or not, and clears the drunk flag; this runs only
            // where the server subscription exists.
            if (_isLoopPlaying)
            {
                _loopEventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                _isLoopPlaying = false;
            }

            _isDrunk = false;
        }
    }

    [ClientRpc]
    private void SayClientRpc(SoundEvent soundEvent)
    {
        // Runs on each client, which uses its own _isMale to choose the mouth transform.
        SoundManager.Instance.Play(soundEvent, _isMale ? _maleMouthTransform : _femaleMouthTransform);
    }

    private void OnInteractTool(ushort toolItemId)
    {
        if (toolItemId == 301) //Broom
        {
            SoundManager.Instance.Play(SoundEvent.SND_CUSTOMER_BROOM, transform.position);
            // Plays the sound locally and also passes it to SoundManager's server RPC.
            SoundManager.Instance.PlayServerRpc(SoundEvent.SND_CUSTOMER_BROOM, transform.position);
        }
    }
}
