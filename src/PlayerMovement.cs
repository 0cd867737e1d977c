/*
 * Drives a first-person player through a CharacterController using input from PlayerInput. Each
 * Update either flies the transform directly in noclip or runs the normal path: ground check,
 * landing and fall damage, crouch height changes, then HandleCharacterMovement, which applies look
 * rotation, builds characterVelocity, moves the controller and slides it along obstacles.
 * characterVelocity, isGrounded, _groundNormal and _latestImpactSpeed carry state from one frame
 * to the next, so the landing check reads values left by the previous frame's movement. LateUpdate
 * can override rotation to face a target, FixedUpdate and trigger callbacks track water, and
 * controller hits report the world border. OnEnable must find the camera hierarchy before Start
 * fetches the components that Update uses.
 */
using UnityEngine;
using System;
using Unity.Mathematics;
using Unity.Netcode;

/// <summary>
/// Guarantees both components exist, so the GetComponent calls in Start always find them.
/// </summary>
[RequireComponent(typeof(CharacterController), typeof(PlayerInput))]
public class PlayerMovement : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to be enabled; any later instance logs errors and leaves it
    /// unchanged.
    /// </summary>
    public static PlayerMovement Instance;

    /// <summary>
    /// Added to the capsule height to place fpView, e.g. 1.8 + (-0.15) gives a local eye height of
    /// 1.65 when standing.
    /// </summary>
    public float fpViewHeightOffset = -0.15f;
    public float capsuleHeightStanding = 1.8f;
    public float capsuleHeightCrouching = 0.9f;
    public float jumpForce = 6f;
    public float gravityDownForce = 20f;
    /// <summary>
    /// -1 sets every bit, so by default the ground cast tests all layers.
    /// </summary>
    public LayerMask groundCheckLayers = -1;
    public float groundCheckDistance = 0.05f;
    public float maxSpeedOnGround = 4f;
    public float movementSharpnessOnGround = 20f;
    /// <summary>
    /// Applied to the grounded target velocity when crouching or whenever the capsule is under 1
    /// unit tall.
    /// </summary>
    public float maxSpeedCrouchedRatio = 0.5f;
    public float maxSpeedInAir = 4f;
    public float accelerationSpeedInAir = 4f;
    /// <summary>
    /// Scales both the grounded target speed and the air speed cap while sprinting.
    /// </summary>
    public float sprintSpeedModifier = 1.5f;
    /// <summary>
    /// Multiplies raw look input each frame without Time.deltaTime.
    /// </summary>
    public float rotationSpeed = 200f;
    public float crouchingSharpness = 20f;
    /// <summary>
    /// Footsteps per unit of distance travelled: a step fires each 1/frequency units, so 1 means
    /// one step per unit.
    /// </summary>
    public float footstepSfxFrequency = 1f;
    public float footstepSfxFrequencyWhileSprinting = 1f;

    /// <summary>
    /// The four fall values map impact speed linearly to damage: speed 20 gives t = (20-10)/20 =
    /// 0.5 and damage Lerp(10,50,0.5) = 30. Speeds at or below 10 deal none, and Mathf.Lerp clamps
    /// t, so anything above 30 deals 50.
    /// </summary>
    public float minSpeedForFallDamage = 10f;
    public float maxSpeedForFallDamage = 30f;
    public float fallDamageAtMinSpeed = 10f;
    public float fallDamageAtMaxSpeed = 50f;

    /// <summary>
    /// When false, a qualifying landing plays the Land sound instead of sending damage.
    /// </summary>
    public bool recievesFallDamage;
    /// <summary>
    /// When false, move input is zeroed, and look, jump, crouch and sprint are ignored, but gravity
    /// and existing velocity still apply.
    /// </summary>
    public bool canMove = true;
    public float speedEffectModifier = 1f;
    public float gravityEffectModifier = 1f;
    public float jumpForceEffectModifier = 1f;
    
    /// <summary>
    /// World-space velocity in units per second. It persists across frames and is written by
    /// movement and AddForceToPlayer.
    /// </summary>
    public Vector3 characterVelocity;

    [HideInInspector]
    public Transform fpView;
    [HideInInspector]
    public Transform fpHands;
    public Camera mainCamera;

    private PlayerInput _inputHandler;
    private CharacterController _characterController;
    private Vector3 _groundNormal;
    /// <summary>
    /// Velocity from the frame when the obstacle cast hit, kept because that hit projects
    /// characterVelocity onto the surface and removes its vertical speed.
    /// </summary>
    private Vector3 _latestImpactSpeed;
    /// <summary>
    /// Time.time of the last jump. GroundCheck is skipped for k_JumpGroundingPreventionTime after
    /// it.
    /// </summary>
    private float _lastTimeJumped;
    /// <summary>
    /// Accumulated camera pitch in degrees, clamped to ±89.
    /// </summary>
    private float _cameraVerticalAngle;
    /// <summary>
    /// Distance travelled on the ground since the last footstep event.
    /// </summary>
    private float _footstepDistanceCounter;

    /// <summary>
    /// Updated only when the ground cast hits, so it can hold an older surface.
    /// </summary>
    public RaycastHit groundRaycastHit;

    /// <summary>
    /// Highest y reached while airborne. The landing check compares it with the landing height,
    /// then resets it to 0.
    /// </summary>
    private float _maxPosYNotGrounded;
    private const float k_JumpGroundingPreventionTime = 0.2f;
    /// <summary>
    /// Used while already airborne so the cast does not pull the player onto ground from a
    /// distance.
    /// </summary>
    private const float k_GroundCheckDistanceInAir = 0.07f;

    /// <summary>
    /// Layers the FixedUpdate raycast treats as water.
    /// </summary>
    [SerializeField] private LayerMask _waterLM;

    /// <summary>
    /// Set on first contact with a WorldBorder object so the event is not repeated on every
    /// contact.
    /// </summary>
    private bool _hitWorldBorder;

    private Transform playerTransform;
    #region lookAt

    private bool _isPositionFrozen;
    private Vector3 _freezePosition;
    private bool _enableLookAt;
    public Transform lookAtTransform;
    /// <summary>
    /// Receives the new look-at state each time either SetLookAt overload runs.
    /// </summary>
    public Action<bool> onLookAt;

    #endregion
    
    public bool isGrounded { get; private set; }
    public bool hasJumpedThisFrame { get; private set; }
    public bool isDead { get; private set; }
    public bool isCrouching { get; private set; }
    public bool isSprinting { get; private set; }
    /// <summary>
    /// Set by entering and leaving colliders tagged Water, unlike isOverWater, which comes from the
    /// FixedUpdate raycast.
    /// </summary>
    public bool isInWater { get; private set; }
    public bool isOverWater { get; private set; }

    private void OnEnable()
    {
        if (Instance != null)
        {
            Debug.LogError("PlayerMovement");
            Debug.LogError("Instance duplicate");
            return;
        }

        Instance = this;
        // Relies on the hierarchy: child 0 is the view pivot, and its child 1 holds the hands.
        fpView = transform.GetChild(0);
        fpHands = fpView.GetChild(1);
        mainCamera = fpView.GetComponentInChildren<Camera>();
        playerTransform = transform;
    }

    private void Start()
    {
        _characterController = GetComponent<CharacterController>();
        _inputHandler = GetComponent<PlayerInput>();
        // Lets the controller push itself out of colliders it overlaps, e.g. after a
        // crouch-to-stand change or a teleport.
        _characterController.enableOverlapRecovery = true;
    }

    /// <summary>
    /// Toggled by SetNoclip, which also disables the controller, so Update moves the transform
    /// directly.
    /// </summary>
    private bool _noclip;
    [SerializeField] private float _noclipSpeedModifier = 2f;
    /// <summary>
    /// Both flags negate input. NonSerialized keeps them out of saved component data.
    /// </summary>
    [NonSerialized] public bool invertMove;
    [NonSerialized] public bool invertLook;

    private void Update()
    {
        // The noclip branch skips the ground check, crouching, gravity, the position freeze and
        // the PlayerManager update, and does not apply invertLook.
        if (_noclip)
        {
            //rotate camera based on input
            playerTransform.Rotate(new Vector3(0f, (_inputHandler.GetLookInputsHorizontal() * rotationSpeed), 0f),
                Space.Self);
            _cameraVerticalAngle += _inputHandler.GetLookInputsVertical() * rotationSpeed;
            _cameraVerticalAngle = Mathf.Clamp(_cameraVerticalAngle, -89f, 89f);
            fpView.transform.localEulerAngles = new Vector3(_cameraVerticalAngle, 0, 0);
            var inputMove = canMove ? _inputHandler.GetMoveInput() : Vector3.zero;
            // Transformed by fpView rather than the body, so the camera pitch tilts the movement
            // and the player flies where it looks.
            inputMove = fpView.TransformVector(inputMove);
            // With the defaults this is 4 * 2 = 8 units per second.
            var moveDistance = inputMove * (maxSpeedOnGround * _noclipSpeedModifier);
            transform.position += moveDistance * Time.deltaTime;
            UpdateNoclipSpeedByHotkey();
            return;
        }
        
        hasJumpedThisFrame = false;

        // Saved before GroundCheck overwrites isGrounded, so the airborne-to-grounded transition
        // can be detected.
        bool lastIsGrounded = isGrounded;

        // Ground Check
        GroundCheck();

        if (!isGrounded && transform.position.y > _maxPosYNotGrounded)
        {
            _maxPosYNotGrounded = transform.position.y;
        }

        // Landing
        if (isGrounded && !lastIsGrounded)
        {
            // Drops no taller than the step offset produce no sound or damage.
            if (_maxPosYNotGrounded - transform.position.y > _characterController.stepOffset)
            {
                float fallMinMaxSub = maxSpeedForFallDamage - minSpeedForFallDamage;
                // Takes the more negative of the last frame's vertical velocity and the stored
                // impact velocity, then negates it into a positive fall speed.
                float lerp = (-Mathf.Min(characterVelocity.y, _latestImpactSpeed.y) - minSpeedForFallDamage) /
                             fallMinMaxSub;
                if (recievesFallDamage && lerp > 0f)
                {
                    // Damage is cast to short and sent to the server as Physical damage.
                    PlayerNet.Instance.HitServerRpc((short)Mathf.Lerp(fallDamageAtMinSpeed, fallDamageAtMaxSpeed, lerp), EffectsController.EffectType.Physical);
                    onSoundEvent?.Invoke(SoundEvent.FallDamage, 0);
                }
                else
                {
                    onSoundEvent?.Invoke(SoundEvent.Land, 0);
                }
            }

            _maxPosYNotGrounded = 0f;
        }

        // Crouching
        isCrouching = canMove && _inputHandler.GetCrouchInputHeld() && !_inputHandler.GetJumpInputDown(); // prevent jumphitbox glitch
        
        if (isCrouching && _characterController.height > capsuleHeightCrouching)
        {
            // Shrinks at crouchingSharpness units per second and clamps at the crouch height. At
            // 20 and 60 fps, that is about 0.33 per frame, so 1.8 reaches 0.9 in about three
            // frames.
            _characterController.height -= crouchingSharpness * Time.deltaTime;
            
            if (_characterController.height < capsuleHeightCrouching)
            {
                _characterController.height = capsuleHeightCrouching;
            }
            
            // Recentred at half height so the capsule bottom stays at the transform position as
            // the height changes.
            _characterController.center = Vector3.up * (_characterController.height * 0.5f);
            fpView.transform.localPosition =
                new Vector3(0, _characterController.height + fpViewHeightOffset, 0);
        }
        else if (!isCrouching && _characterController.height < capsuleHeightStanding)
        {
            // Is it safe to stand up?
            bool hasCleared = true;
            // Tests a standing-height capsule against all layers, ignoring triggers. Any collider
            // other than the player's own blocks standing, and the height then stays where it is.
            foreach (var collider in Physics.OverlapCapsule(GetCapsuleBottomHemisphere(),
                         GetCapsuleTopHemisphere(capsuleHeightStanding), _characterController.radius, ~0,
                         QueryTriggerInteraction.Ignore))
            {
                if (collider != _characterController)
                {
                    hasCleared = false;
                    break;
                }
            }

            // stand up if it's safe
            if (hasCleared)
            {
                _characterController.height += crouchingSharpness * Time.deltaTime;
                
                if (_characterController.height > capsuleHeightStanding)
                {
                    _characterController.height = capsuleHeightStanding;
                }
                
                _characterController.center = Vector3.up * (_characterController.height * 0.5f);
                fpView.transform.localPosition =
                    new Vector3(0, _characterController.height + fpViewHeightOffset, 0);
            }
        }

        // Runs after the crouch resize so the height check in movement sees this frame's capsule.
        HandleCharacterMovement();
        
        // Movement and velocity are still computed, but the position is snapped back afterwards.
        if (_isPositionFrozen)
        {
            transform.position = _freezePosition;
        }
        PlayerManager.Instance.localPlayerPosition = transform.position;
    }

    private void LateUpdate()
    {
        // Runs after Update, so it overrides this frame's rotation. The body direction is not
        // flattened, so a target above or below also tilts the body.
        if (_enableLookAt)
        {
            var bodyDir = lookAtTransform.position - transform.position;
            transform.rotation = Quaternion.LookRotation(bodyDir, Vector3.up);

            var lookAtPosDir = lookAtTransform.position - fpView.position;
            fpView.LookAt(lookAtTransform);
        }
    }

    /// <summary>
    /// Sets isGrounded and _groundNormal from a downward capsule cast, and snaps the player down
    /// onto walkable ground that is within range.
    /// </summary>
    private void GroundCheck()
    {
        // Make sure that the ground check distance while already in air is very small, to prevent suddenly snapping to ground
        float chosenGroundCheckDistance =
            isGrounded ? (_characterController.skinWidth + groundCheckDistance) : k_GroundCheckDistanceInAir;

        // reset values before the ground check
        isGrounded = false;
        _groundNormal = Vector3.up;

        // only try to detect ground if it's been a short amount of time since last jump; otherwise we may snap to the ground instantly after we try jumping
        if (Time.time >= _lastTimeJumped + k_JumpGroundingPreventionTime)
        {
            // if we're grounded, collect info about the ground normal with a downward capsule cast representing our character capsule
            if (Physics.CapsuleCast(GetCapsuleBottomHemisphere(), GetCapsuleTopHemisphere(_characterController.height),
                    _characterController.radius, Vector3.down, out var hit, chosenGroundCheckDistance, groundCheckLayers,
                    QueryTriggerInteraction.Ignore))
            {
                // storing the upward direction for the surface found
                groundRaycastHit = hit;
                // Stored even when the surface proves too steep, but only the grounded path reads
                // it.
                _groundNormal = hit.normal;

                // Only consider this a valid ground hit if the ground normal goes in the same direction as the character up
                // and if the slope angle is lower than the character controller's limit
                if (Vector3.Dot(hit.normal, transform.up) > 0f &&
                    IsNormalUnderSlopeLimit(_groundNormal))
                {
                    isGrounded = true;

                    // handle snapping to the ground
                    if (hit.distance > _characterController.skinWidth)
                    {
                        // Pulls the controller down by the gap, which keeps it attached when
                        // walking down slopes and steps.
                        _characterController.Move(Vector3.down * hit.distance);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Applies look rotation, builds characterVelocity, moves the controller, then slides the
    /// velocity along any obstacle the move ran into.
    /// </summary>
    private void HandleCharacterMovement()
    {
        // horizontal character rotation
        {
            if (canMove)
            {
                var horizontal = _inputHandler.GetLookInputsHorizontal();
                var rotationAmount = horizontal * rotationSpeed * (invertLook ? -1 : 1);
                playerTransform.Rotate(new Vector3(0f, rotationAmount, 0f), Space.Self);
            }
        }

        // vertical camera rotation
        {
            if (canMove)
            {
                var vertical = _inputHandler.GetLookInputsVertical();
                var rotationAmount = vertical * rotationSpeed * (invertLook ? -1 : 1);
                _cameraVerticalAngle += rotationAmount;
            }
        }

        // Clamped even when canMove is false, so the pitch always stays within ±89.
        _cameraVerticalAngle = Mathf.Clamp(_cameraVerticalAngle, -89f, 89f);

        fpView.transform.localEulerAngles = new Vector3(_cameraVerticalAngle, 0, 0);
        
        // The XOR lets alwaysRun flip the run button: with alwaysRun on, releasing the button
        // sprints and holding it walks.
        bool isSprintingHeld = AppSettingsManager.Instance.appSettings.input.alwaysRun ^ _inputHandler.GetRunInputHeld();
        // Sprinting also requires the networked PlayerNet angle to be within ±92.5.
        isSprinting = canMove && isSprintingHeld && !isCrouching && Mathf.Abs(PlayerNet.Instance.hAngleNet.Value) <= 92.5f;

        // e.g. sprint 1.5 times an effect modifier of 1 gives a grounded target of 4 * 1.5 = 6.
        float chosenMaxMoveSpeed = isSprinting ? sprintSpeedModifier : 1f;
        chosenMaxMoveSpeed *= speedEffectModifier;

        Vector3 worldSpaceMoveInput = _inputHandler.GetMoveInput() * (invertMove ? -1 : 1);
        // Transformed by the body, which only yaws, so the camera pitch adds no vertical
        // component.
        Vector3 targetMoveVector = playerTransform.TransformVector(canMove ? worldSpaceMoveInput : Vector3.zero);

        // character movement handling
        if (isGrounded)
        {
            Vector3 targetVelocity = targetMoveVector *
                                     (maxSpeedOnGround * chosenMaxMoveSpeed);

            // The height check also slows the player while the capsule is still growing back from
            // a crouch.
            if (isCrouching || _characterController.height < 1)
            {
                targetVelocity *= maxSpeedCrouchedRatio;
            }
            // reduce speed if on a slope
            targetVelocity =
                GetDirectionReorientedOnSlope(targetVelocity.normalized, _groundNormal) * targetVelocity.magnitude;

            // Closes a fraction sharpness*dt of the gap each frame, e.g. 20 * 0.016 = 0.32. Lerp
            // clamps t, so at frame times of 0.05 s or more it reaches the target at once.
            characterVelocity = Vector3.Lerp(characterVelocity, targetVelocity,
                movementSharpnessOnGround * Time.deltaTime);

            if (canMove && isGrounded && _inputHandler.GetJumpInputDown())
            {
                // Vertical speed is zeroed before the jump impulse, so the jump height does not
                // depend on slope motion.
                characterVelocity = new Vector3(characterVelocity.x, 0f,
                    characterVelocity.z);
                characterVelocity += Vector3.up * (jumpForce * jumpForceEffectModifier);
                
                onSoundEvent?.Invoke(SoundEvent.Jump, 0);
                
                _lastTimeJumped = Time.time;
                hasJumpedThisFrame = true;

                // Cleared at once, and the jump timestamp keeps GroundCheck from setting it again
                // for 0.2 s.
                isGrounded = false;
                _groundNormal = Vector3.up;
            }
            
            // footsteps sound
            var footstepSfxFrequencyHappening =
                isSprinting ? footstepSfxFrequencyWhileSprinting : footstepSfxFrequency;
            // Checked before the counter grows. A frequency of 0 gives an infinite threshold, so
            // no footstep event fires.
            if (_footstepDistanceCounter >= 1f / footstepSfxFrequencyHappening)
            {
                _footstepDistanceCounter = 0f;
                onSoundEvent?.Invoke(SoundEvent.FootStep, 0);
            }

            // Uses the full velocity magnitude, so any vertical motion also counts as distance.
            _footstepDistanceCounter += characterVelocity.magnitude * Time.deltaTime;
        }
        else
        {
            // add air acceleration
            characterVelocity += targetMoveVector * (accelerationSpeedInAir * Time.deltaTime);

            // limit air speed to a maximum, but only horizontally
            var verticalVelocity = characterVelocity.y;
            var horizontalVelocity = Vector3.ProjectOnPlane(characterVelocity, Vector3.up);
            // Caps horizontal speed at maxSpeedInAir times the sprint multiplier, e.g. 6 while
            // sprinting, and leaves vertical speed free.
            horizontalVelocity = Vector3.ClampMagnitude(horizontalVelocity, maxSpeedInAir * chosenMaxMoveSpeed);
            characterVelocity = horizontalVelocity + (Vector3.up * verticalVelocity);

            // apply the gravity to the velocity
            characterVelocity += Vector3.down * (gravityDownForce * gravityEffectModifier * Time.deltaTime);
        }

        // Movement
        var bottom = GetCapsuleBottomHemisphere();
        var top = GetCapsuleTopHemisphere(_characterController.height);
        _characterController.Move(characterVelocity * Time.deltaTime); // apply move

        // Determine if an obstacle is on the way (management of cases where the built-in character controller collision are not enough)
        _latestImpactSpeed = Vector3.zero;
        // Tests all layers. On a hit, the velocity loses its component into the surface, so
        // landing removes the downward speed and hitting a wall leaves only a slide along it.
        if (Physics.CapsuleCast(bottom, top, _characterController.radius,
                characterVelocity.normalized, out var hit, characterVelocity.magnitude * Time.deltaTime, ~0,
                QueryTriggerInteraction.Ignore))
        {
            // We remember the last impact speed because the fall damage logic might need it
            _latestImpactSpeed = characterVelocity;
            // collided with an obstacle; prevent the velocity going to far into obstacle (make it slide it rather, along the obstacle)
            characterVelocity = Vector3.ProjectOnPlane(characterVelocity, hit.normal);
        }
    }

    // Returns true if the slope angle represented by the given normal is under the slope angle limit of the character controller
    private bool IsNormalUnderSlopeLimit(Vector3 normal)
    {
        // Measures against the player's up, so a normal within slopeLimit degrees counts as
        // walkable.
        return Vector3.Angle(playerTransform.up, normal) <= _characterController.slopeLimit;
    }

    // Gets the center point of the bottom hemisphere of the character controller capsule    
    private Vector3 GetCapsuleBottomHemisphere()
    {
        return playerTransform.position + (playerTransform.up * _characterController.radius);
    }

    // Gets the center point of the top hemisphere of the character controller capsule    
    private Vector3 GetCapsuleTopHemisphere(float atHeight)
    {
        // atHeight lets the stand-up check test the standing height rather than the current one.
        return playerTransform.position + (playerTransform.up * (atHeight - _characterController.radius));
    }

    // Returns the given movement direction vector projected on the given hit normal using the character's size and step params
    public Vector3 GetDirectionReorientedOnSlope(Vector3 direction, Vector3 slopeNormal)
    {
        // directionRight is perpendicular to the direction and to up. Crossing the normal with it
        // gives a direction lying on the slope. On flat ground, forward gives (-1,0,0), then
        // (0,0,1), so the direction is unchanged.
        Vector3 directionRight = Vector3.Cross(direction, playerTransform.up);
        return Vector3.Cross(slopeNormal, directionRight).normalized;
    }

    #region Teleport
    /// <summary>
    /// The controller is disabled around the assignment so the transform moves directly. Velocity
    /// is left unchanged.
    /// </summary>
    public void Teleport(Vector3 pos)
    {
        _characterController.enabled = false;
        transform.position = pos;
        _characterController.enabled = true;
    }

    #endregion

    #region lookAt

    public void SetLookAt(Transform t)
    {
        lookAtTransform = t;
        _enableLookAt = true;
        onLookAt?.Invoke(_enableLookAt);
    }

    /// <summary>
    /// The parameterless overload turns look-at off, and both overloads notify onLookAt.
    /// </summary>
    public void SetLookAt()
    {
        _enableLookAt = false;
        onLookAt?.Invoke(_enableLookAt);
    }
    
    /// <summary>
    /// With the controller disabled, noclip movement has no collision.
    /// </summary>
    public void SetNoclip(bool v)
    {
        _noclip = v;
        _characterController.enabled = !_noclip;
    }
    
    #endregion
    public void FreezePosition(bool v)
    {
        if (v)
        {
            // Snapshot taken once. Update restores it after every move until the freeze is
            // released.
            _freezePosition = transform.position;
            _isPositionFrozen = true;
        }
        else
        {
            _isPositionFrozen = false;
        }
    }
    
    private void FixedUpdate()
    {
        // Only runs while airborne, so isOverWater keeps its last value while grounded.
        if (!isGrounded)
        {
            // Starts 0.5 above the feet and reaches 1 unit down, hitting water triggers on
            // _waterLM.
            Ray ray = new Ray(transform.position + Vector3.up / 2, Vector3.down);
            isOverWater = Physics.Raycast(ray, out var hit2, 1f, _waterLM, QueryTriggerInteraction.Collide);
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Water"))
        {
            isInWater = true;
        }
    }
    
    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Water"))
        {
            isInWater = false;
        }
    }
    
    private void OnControllerColliderHit(ControllerColliderHit hit)
    {
        // The flag is cleared by the next controller hit on something other than the border or
        // walkable ground, so a border contact reports only once until such a hit happens.
        if (!_hitWorldBorder && hit.gameObject.CompareTag("WorldBorder"))
        {
            _hitWorldBorder = true;
            // The server is told through a game event, and the shield sound plays locally.
            Game.Instance.InvokeGameEventServerRpc(GameEvent.WorldWall, 0u, 0);
            onSoundEvent?.Invoke(SoundEvent.DemoShield, 0);
        }
        else if (_hitWorldBorder && !hit.gameObject.CompareTag("WorldBorder") && !IsNormalUnderSlopeLimit(hit.normal))
        {
            _hitWorldBorder = false;
        }
    }

    private void UpdateNoclipSpeedByHotkey()
    {
        // These hotkeys only work in debug mode and change the noclip speed by 0.25 per press.
        if (!Master.Instance.isDebug) return;
        
        if (Input.GetKeyDown(KeyCode.Comma))
        {
            _noclipSpeedModifier -= 0.25f;
        }

        if (Input.GetKeyDown(KeyCode.Period))
        {
            _noclipSpeedModifier += 0.25f;
        }
    }

    /// <summary>
    /// Numbered from 1, so Jump is 2 and DemoShield is 5.
    /// </summary>
    public enum SoundEvent : byte
    {
        FootStep = 1,
        Jump,
        Land,
        FallDamage,
        DemoShield
    }
    
    /// <summary>
    /// Every invocation here passes 0 as the byte argument.
    /// </summary>
    public Action<SoundEvent, byte> onSoundEvent;
    
    /// <summary>
    /// Adds force directly to velocity, with no deltaTime or mass. Like a jump, it first discards
    /// the current vertical speed.
    /// </summary>
    public void AddForceToPlayer(Vector3 force)
    {
        characterVelocity = new Vector3(characterVelocity.x, 0f, characterVelocity.z);
        characterVelocity += force;
    }
}
