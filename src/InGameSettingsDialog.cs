/*
 * A settings popup that pops with a 0.1 second delay on Start and closes on either confirm or
 * cancel, without calling any handlers of its own.
 */
using UnityEngine;
using Ralritor;

public class InGameSettingsDialog : BaseDialog
{
    [SerializeField]
    private InputIcon _confirmIcon;
    [SerializeField]
    private InputIcon CancelIcon;

    private void Start()
    {
        Pop(popDelay: 0.1f);
    }

    protected override void OnInitialised()
    {
        // The icons are stopped and switched to controller only when no player uses the keyboard;
        // otherwise they keep their existing type.
        if (PlayerManager.Instance.AnyPlayersUsingInputType(InputType.Keyboard) == false)
        {
            _confirmIcon.gameObject.GetComponent<InputIcon>().StopAnimation();
            _confirmIcon.gameObject.GetComponent<InputIcon>().InputType = InputType.Controller;
            CancelIcon.gameObject.GetComponent<InputIcon>().StopAnimation();
            CancelIcon.gameObject.GetComponent<InputIcon>().InputType = InputType.Controller;
        }
    }

    public override void ConfirmationInput()
    {
        CloseAction();
    }

    public override void CancelInput()
    {
        CloseAction();
    }
}
