/*
 * Moves a CharacterController-driven character in the x/y plane, one step per call to
 * UpdatePlayerMovement rather than in a Unity update callback. Each step either counts down a
 * freeze, plays out a knockback, or reads the public input fields to set horizontal speed and
 * trigger jumps. It then detects landing and take-off, carries the character along with the
 * platform it stands on, applies external force and gravity, and moves the controller. Animator
 * parameters, sounds and dust particles are updated along the way through virtual hooks that
 * subclasses can override.
 */
using UnityEngine;

/// <summary>
/// Unity adds a CharacterController if one is missing, so the GetComponent call in Awake finds one.
/// </summary>
[RequireComponent( typeof (CharacterController))]
public class CharacterMovement : MonoBehaviour
{
    #region fields

    [SerializeField] private ParticleSystem _dustParticles;

    // Associated components
    private PlayerCharacter _playerCharacter;
    private CharacterController _characterController;
    private MovementSettings _movementSettings;
    private JumpSettings _jumpSettings;
    private Animator Animator
    {
        // Forwards to the PlayerCharacter found in Awake, so it cannot be used before Awake has
        // run.
        get { return _playerCharacter.Animator; }
    }

    // Private Variables
    private float _horizontalVelocity = 0.0f;
    private float _verticalVelocity = 0.0f;
    /// <summary>
    /// Latched true by a jump press and cleared by a release, so it reports whether jump is being
    /// held.
    /// </summary>
    private bool _jumpButtonDown = false;
    private bool _doubleJumpAvailable;
    private float _pushDir = 0.0f;
    /// <summary>
    /// Starts at 0, so the first input past the dead zone in either direction always turns the
    /// character.
    /// </summary>
    private int _lastFaceDir = 0;
    /// <summary>
    /// Value of isGrounded from the previous step; checkCollisions compares the two to find landing
    /// and take-off.
    /// </summary>
    private bool _grounded = false;
    private bool _downAndJump = false;
    private float _timeLeftFrozen;
    private bool _freeze;
    private float _timeLeftInKnockback;
    private Vector3 _knockBackForce;
    private bool _inKnockback = false;

    // Input
    public float HorizontalMovement = 0.0f;
    /// <summary>
    /// Input fields are set from outside before each UpdatePlayerMovement; nothing in this class
    /// clears JumpPressed or JumpReleased.
    /// </summary>
    public float VerticalMovement = 0.0f;
    public bool JumpPressed = false;
    public bool JumpReleased = false;

    // Public accesors
    public bool DownAndJumpPressed
    {
        get { return _downAndJump; }
    }

    public int DirectionInX
    {
        get { return _lastFaceDir; }
    }

    public float HorizontalVelocity
    {
        get { return _horizontalVelocity; }
    }

    public Vector3 CurrentVelocity
    {
        // Velocity the controller reports from its most recent Move call.
        get { return _characterController.velocity; }
    }

    /// <summary>
    /// Consumed once per movement step: x is added to horizontal speed, y above 0.1 replaces
    /// vertical speed, and then it is reset to zero.
    /// </summary>
    public Vector3 ExternalForce { get; set; }

    public bool IsGrounded
    {
        get { return _grounded; }
    }
#region platform support


    // Platform support
    public  Transform activePlatform;
    /// <summary>
    /// Character position in the platform's local space after the last step; with the world
    /// position below it gives how far the platform moved.
    /// </summary>
    Vector3 activeLocalPlatformPoint;
    Vector3 activeGlobalPlatformPoint;
#endregion
#endregion

#region Methods

    // Intial setup
    private void Awake()
    {
        _characterController = gameObject.GetComponent<CharacterController>();
        _playerCharacter = GetComponent<PlayerCharacter>();
    }

    #region local methods
    // Internal initialization
    private void Start()
    {
        _grounded = false;
        _jumpButtonDown = false;
        _doubleJumpAvailable = true;
        _inKnockback = false;

        // The Config singleton must already exist when Start runs.
        _movementSettings = ManualSingleton<Config>.Instance.MovementSettings;
        _jumpSettings = ManualSingleton<Config>.Instance.JumpSettings;
    }
    #endregion

    public void UpdatePlayerMovement()
    {
        // A frozen character neither moves nor falls until the timer runs out.
        if (_freeze)
        {
            processFreeze();
            return;
        }
        // During knockback, input and jumping are ignored, but the knockback speeds still go
        // through UpdateMovement.
        if (_inKnockback)
        {
            processKnockback();
        }
        else
        {
            processInputMovement();
            HandleActionInputs();
        }

        UpdateMovement();
    }

    #region Input movement handling
    // Handle player input and assign movement accordingly
    private void processInputMovement()
    {
        _horizontalVelocity = 0.0f;

        float hAxisValue = HorizontalMovement;
        // Example: with a dead zone of 0.2, an axis value of 0.5 becomes 1, then 1 × MoveSpeed ×
        // SpeedMultiplier; a value of 0.1 leaves speed at 0 and keeps the current facing.
        if (hAxisValue > _movementSettings.ControllerDeadZone || hAxisValue < -_movementSettings.ControllerDeadZone)
        {
            _horizontalVelocity = hAxisValue > 0 ? 1 : -1;
            if (_horizontalVelocity != _lastFaceDir)
            {
                faceCharacterInHorVelDirection((int) _horizontalVelocity);
            }
        }

        _horizontalVelocity *= (_movementSettings.MoveSpeed* _playerCharacter.SpeedMultiplier);
    }

    public virtual void faceCharacterInHorVelDirection(int dir)
    {
        _lastFaceDir = dir;
        // Any dir that is not positive, including 0, turns the mesh to -90 degrees.
        _playerCharacter.CharacterMesh.localEulerAngles = (dir > 0) ?
           new Vector3(0.0f, 90.0f, 0.0f) : new Vector3(0.0f, -90.0f, 0.0f);
    }

    // Handle jumping
    private void HandleActionInputs()
    {
        ProcessJump();
    }

    private void ProcessJump()
    {
        if (JumpPressed)
        {
            _jumpButtonDown = true;
        }
        else if (JumpReleased && _jumpButtonDown)
        {
            _jumpButtonDown = false;
        }

        _downAndJump = false;
        // Holding jump while grounded with vertical input below the drop-through dead zone only
        // sets the DownAndJumpPressed flag. It also blocks the jump branch for that step.
        if (_jumpButtonDown &&
             _characterController.isGrounded &&
             VerticalMovement < _jumpSettings._dropThroughPlatformDeadZone)
        {
             _downAndJump = true;
        }
        else if ((VerticalMovement >= _jumpSettings._dropThroughPlatformDeadZone) && JumpPressed)
        {
            bool canJump = false;
            float multiplier = 1f;
            if (_characterController.isGrounded)
            {
                canJump = true;
            }
            else if (_doubleJumpAvailable)
            {
                if (ManualSingleton<GameplayManager>.Instance.IsDoubleJumpEnabled)
                {
                    canJump = true;
                    _doubleJumpAvailable = false;
                    multiplier = _jumpSettings.DoubleJumpMultiplier;
                }
                else
                {
                     ManualSingleton<SoundManager>.Instance.Play("CantJump", SoundManager.Channel.FX);
                }
            }
            if (canJump)
            {
                // Detaching from the platform stops the platform offset from pulling the character
                // back during the jump.
                this.activePlatform = null;
                _verticalVelocity = _jumpSettings.InitialJumpSpeed * multiplier;
                // _doubleJumpAvailable is still true only for a ground jump, because the air
                // branch has just cleared it.
                if (_doubleJumpAvailable)
                {
                    jump("Jump");
                }
                else
                {
                    jump("DoubleJump");
                }
            }
        }
    }
#region Animation
    protected virtual void jump(string jumpType)
    {
        // jumpType is used as the animator trigger name, as part of the sound key Handle:jumpType,
        // and to pick the effect prefab.
        Animator.SetTrigger(jumpType);
        ManualSingleton<SoundManager>.Instance.Play(_playerCharacter.Player.CharacterDefinition.Handle + ":" + jumpType, SoundManager.Channel.FX);
        
        ManualSingleton<PrefabFactory>.Instance.SpawnLocal((jumpType == "Jump") ? "JumpEffect" : "DoubleJumpEffect", transform.position, Quaternion.identity, null);
    }
#endregion
#endregion

    #region position and velocity updates
    // Main update function
    private void UpdateMovement()
    {
        // Grounding is updated first so that a take-off can clear activePlatform before the
        // platform offset is applied.
        checkCollisions();
        // Carries the character by how far its point on the platform moved since the last frame.
        if (activePlatform != null)
        {
            // Example: if the platform moved 0.5 right since the last step, the stored local point
            // now maps 0.5 further right, and the controller is moved by (0.5, 0, 0).
            _characterController.Move(activePlatform.TransformPoint(activeLocalPlatformPoint) - activeGlobalPlatformPoint);
        }
        processMovement();

        if (activePlatform != null)
        {
            // Stored after this step's own move, so next step's difference holds only the
            // platform's motion.
            activeGlobalPlatformPoint = transform.position;
            activeLocalPlatformPoint = activePlatform.InverseTransformPoint(transform.position);
        }

        transform.SetZ(0.0f);
    }

    private void OnControllerColliderHit(ControllerColliderHit hit)
    {
        // Only contacts below the controller's centre, meaning surfaces it stands on, become the
        // active platform.
        if (hit.point.y < _characterController.bounds.center.y)
        {
            activePlatform = hit.collider.transform;
        }
    }

    private void checkCollisions()
    {
        // Acts only when grounding changes. Landing restores the double jump and leaving the
        // ground drops the platform.
        if (_characterController.isGrounded && !_grounded)
        {
            _doubleJumpAvailable = true;
            characterGrounded(true);
        }
        else if (!_characterController.isGrounded && _grounded)
        {
            activePlatform = null;
            characterGrounded(false);

        }
    }

    protected virtual void characterGrounded(bool grounded)
    {
        _grounded = grounded;
        Animator.SetBool("Grounded", grounded);
        // Dust emission follows grounding here; updateRunAnimSpeed narrows it to moving above 0.2
        // while grounded.
        _dustParticles.enableEmission = grounded;
    }

    private void processMovement()
    {
        // Apply gravity
        _horizontalVelocity += ExternalForce.x;

        if (ExternalForce.y > 0.1f)
        {
            _verticalVelocity = ExternalForce.y;
        }
        else if(_verticalVelocity > -_movementSettings.MaxFallSpeeed)
        {
            _verticalVelocity = _verticalVelocity - (_movementSettings.Gravity * Time.deltaTime);
        }
        ExternalForce = Vector3.zero;

        // Clamps to -1 rather than 0, so a grounded controller keeps moving slightly down and
        // stays in contact with the ground for isGrounded.
        if (_characterController.isGrounded && _verticalVelocity < -1f)
        {
            _verticalVelocity = -1f;
        }

        Vector3 moveVector = new Vector3(_horizontalVelocity, _verticalVelocity, 0);

        // Move character controller
        MoveController(moveVector, Time.deltaTime);

        if (_characterController.isGrounded)
            updateRunAnimSpeed(Mathf.Abs(_horizontalVelocity));
    }
    protected virtual void updateRunAnimSpeed(float absHorVelocity)
    {
        Animator.SetFloat("MovementSpeed", absHorVelocity);
        _dustParticles.enableEmission = (absHorVelocity > 0.2f);
    }

    /// <summary>
    /// Speeds are per second: a speed of 6 over 0.02 s moves 0.12 units.
    /// </summary>
    public void MoveController(Vector3 moveVector, float deltaTime)
    {
        _characterController.Move(moveVector*deltaTime);
    }
    #endregion

    #region freeze

    public void FreezePlayer(float freezeTime)
    {
        _freeze = true;
        _timeLeftFrozen = freezeTime;
        // Movement is blocked on the PlayerCharacter until processFreeze ends it.
        _playerCharacter.BlockPlayerMovement(true);
    }

    private void processFreeze()
    {
        _timeLeftFrozen -= Time.deltaTime;

        // Example: a freezeTime of 1.5 with 0.5 s steps unfreezes on the third step. Velocities
        // are zeroed so no speed from before the freeze carries over.
        if (_timeLeftFrozen <= 0.0f)
        {
            _playerCharacter.BlockPlayerMovement(false);
            _freeze = false;
            _verticalVelocity = 0.0f;
            _horizontalVelocity = 0.0f;
        }
    }
    #endregion

    #region knockback

    public void KnockBackPlayer(Vector3 position, float stunTime, Vector3 knockbackForce)
    {
        _inKnockback = true;
        _knockBackForce = knockbackForce;
        _timeLeftInKnockback = stunTime;
        // Pushes away from the hit source: a source at x = 3 and a character at x = 1 gives -1, to
        // the left. Equal x gives +1.
        _pushDir = (position.x > transform.position.x) ? -1 : 1;
        _horizontalVelocity = 0f;
        _verticalVelocity = 0f;
    }

    private void processKnockback()
    {
        _horizontalVelocity = _pushDir *_knockBackForce.x;
        // Re-set every step, so processMovement subtracts gravity from force.y only once per step
        // instead of letting it build up.
        _verticalVelocity = _knockBackForce.y;
        _timeLeftInKnockback -= Time.deltaTime;

        if (_timeLeftInKnockback <= 0.0f)
        {
            // Only vertical speed is cleared; horizontal speed is overwritten by input handling on
            // the next step.
            _verticalVelocity = 0.0f;
            _inKnockback = false;
            removeStunImpactAnimState();
        }
    }

    protected virtual void removeStunImpactAnimState()
    {
        Animator.SetBool("MissedIdle", false);
        Animator.SetBool("HeavyImpact", false);
    }
    #endregion

    #region player reset
    public void ResetMovement ()
    {
        // Leaves freeze and knockback state and their timers unchanged.
        HorizontalMovement = VerticalMovement = 0.0f;
        _horizontalVelocity = 0.0f;
        _verticalVelocity = 0.0f;
    }
    #endregion
    #endregion
}
