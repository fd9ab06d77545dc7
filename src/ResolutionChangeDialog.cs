/*
 * The countdown starts from _timeOut in OnInitialised, and the message is refreshed every frame.
 * When the countdown reaches zero, CancelInput is called just as a cancel press would call it.
 * Confirm runs the confirm handler and closes, while cancel runs the base cancel handling and
 * closes.
 */
using UnityEngine;

/// <summary>
/// Asks to keep a changed resolution and cancels by itself when the countdown runs out.
/// </summary>
public class ResolutionChangeDialog : BaseDialog
{
    [SerializeField]
    private TextMesh _popupText;

    private float _countdown;
    [SerializeField]
    private float _timeOut = 10;

    private string _message = "REVERTING\nIN {0} SECOND";

    #region Factory methods
    public static ResolutionChangeDialog ShowDialog()
    {
        return DialogManager.Instance.CreateDialog<ResolutionChangeDialog>();
    }
    #endregion

    void Start()
    {
        Pop(popDelay: 0.1f);
    }

    void Update()
    {
        _countdown -= Time.deltaTime;

        if (_countdown <= 0.0f)
        {
            CancelInput();
        }
        else
        {
            // The seconds shown are rounded up, so 9.2 seconds left shows 10 and 0.4 shows 1.
            _popupText.text = string.Format(_message, Mathf.CeilToInt(_countdown));

            // The S is added only for values above 1.0: at 1.0 and below the text reads SECOND,
            // while 1.5 shows 2 with the S.
            if (_countdown > 1.0f)
            {
                _popupText.text += "S";
            }
        }
    }

    protected override void OnInitialised()
    {
        _countdown = _timeOut;
    }
   
    #region Input methods
    public override void ConfirmationInput()
    {
        ConfirmInputEvent();
        CloseAction();
    }

    public override void CancelInput()
    {
        base.CancelInput();
        CloseAction();
    }
    #endregion
}
