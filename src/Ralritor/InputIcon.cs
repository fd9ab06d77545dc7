/*
 * Shows whichever controller, keyboard or remote prompt icon matches InputType, and can alternate
 * the button and key icons on a sine wave. Setting InputType re-syncs visibility at once. Animate
 * enables the component so Update runs the chosen animation. When the animation is None,
 * visibility is re-synced and the component disables itself until Animate enables it again.
 */
using UnityEngine;
using Ralritor;

namespace Ralritor
{
public class InputIcon : MonoBehaviour
{
    public enum AnimationType
    {
        None,
        FlipFlop,
        AvailableInputs
    }

    [SerializeField]
    private GameObject _buttonIcon;

    [SerializeField]
    private UILabel _buttonLabel;

    [SerializeField]
    private string _buttonLocalisationKey;

    [SerializeField]
    private GameObject _keyIcon;

    [SerializeField]
    private UILabel _keyLabel;

    [SerializeField]
    private string _keyLocalisationKey;

    [SerializeField]
    private GameObject _remoteIcon;

    [SerializeField]
    private UILabel _remoteLabel;

    [SerializeField]
    private string _remoteLocalisationKey;

    private Renderer[] _allRenderers;

    private InputType _inputType;
    public InputType InputType
    {
        get
        {
            return _inputType;
        }
        set
        {
            _inputType = value;
            syncWithInputType();
        }
    }

    [HideInInspector]
    [SerializeField]
    private AnimationType _currentAnimation = AnimationType.None;
    public AnimationType CurrentAnimation { get { return _currentAnimation; } }

    /// <summary>
    /// Multiplies real time inside the sine, so 2 gives a period of about 3.14 s, with each icon
    /// shown for roughly half of it.
    /// </summary>
    private float _animationSpeed = 2;

    private float _sinTime = 0;

    /// <summary>
    /// Shows at most one of the three icons, the one matching _inputType, and skips any icon that
    /// is not assigned.
    /// </summary>
    private void syncWithInputType()
    {
        if (_buttonIcon != null) { _buttonIcon.gameObject.SetActive(_inputType == InputType.Controller); }
        if (_keyIcon != null) { _keyIcon.gameObject.SetActive(_inputType == InputType.Keyboard); }
        if(_remoteIcon != null) { _remoteIcon.gameObject.SetActive(_inputType == InputType.Remote); }
    }

    /// <summary>
    /// Uses the renderers cached in Awake, so it does nothing before Awake has run.
    /// </summary>
    public void SetColour(Color colour)
    {
        if(_allRenderers != null)
        {
            foreach(Renderer r in _allRenderers)
            {
                r.material.color = colour;
            }
        }
    }

    void Awake()
    {
        _allRenderers = this.gameObject.GetComponentsInChildren<Renderer>();
    }

    void Update()
    {
        ProcessAnimations();
    }

    private void ProcessAnimations()
    {
        _sinTime = Mathf.Sin(Time.realtimeSinceStartup * _animationSpeed);
        
        switch (_currentAnimation)
        {
            case AnimationType.None:
                syncWithInputType();
                enabled = false;
                break;

            // Negative sine shows the button and positive shows the key. At exactly 0 both are
            // hidden for that frame, and the remote icon is not touched.
            case AnimationType.FlipFlop:
                _buttonIcon.SetActive(_sinTime < 0);
                _keyIcon.SetActive(_sinTime > 0);
                break;

            case AnimationType.AvailableInputs:
                // With no controller attached it falls back to keyboard, but the mode stays
                // AvailableInputs. It checks again each frame and resumes alternating once a
                // controller attaches.
                if(ManualSingleton<InputManager>.Exists() && ManualSingleton<InputManager>.Instance.IsControllerAttached)
                {
                    _buttonIcon.SetActive(_sinTime < 0);
                    _keyIcon.SetActive(_sinTime > 0);
                }
                else
                {
                    InputType = InputType.Keyboard;
                }
                break;

        }
    }

    public void StopAnimation()
    {
        _currentAnimation = AnimationType.None;
        syncWithInputType();
        enabled = false;
    }

    public void Animate(AnimationType animationType, float animationSpeed = 2)
    {
        _animationSpeed = animationSpeed;
        switch (animationType)
        {
            case AnimationType.None:
                StopAnimation();
                break;

            case AnimationType.FlipFlop:
                // Flipping is refused for remote input. The remote icon is shown and the component
                // disabled, while _currentAnimation keeps its old value.
                if(InputType == InputType.Remote)
                {
                    syncWithInputType();
                    enabled = false;
                }
                else
                {
                    _currentAnimation = animationType;
                    enabled = true;
                }
                break;

            case AnimationType.AvailableInputs:
                _currentAnimation = animationType;
                enabled = true;
                break;
        }
    }

    public void ShowAvailableInputTypes(float speed = 2)
    {
        // Keyboard is set first, so the key icon is what shows when no controller is attached.
        this.InputType = InputType.Keyboard;
        Animate(AnimationType.AvailableInputs, speed);
    }

    [System.Obsolete("ShowBothIcons is deprecated and works against design, please use ShowAvailableInputTypes or Animate instead.")]
    public void ShowBothIcons(bool showBoth)
    {
        if(showBoth)
        {
            _buttonIcon.SetActive(true);
            _keyIcon.SetActive(true);
        }
        else
        {
            syncWithInputType();
        }
    }
}
}
