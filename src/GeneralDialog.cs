/*
 * Static factories all lead into ShowDialog, which asks DialogManager for an instance and then
 * sets the text, the buttons and the icon, in that order, before returning it. The button layout
 * depends only on whether a cancel handler is given. Without one, the confirm label sits alone at
 * the centre anchor and cancel input falls through to the confirm path. Both input handlers end by
 * closing the dialog. A timed popup closes itself through a coroutine after the given number of
 * seconds.
 */
using System.Collections;
using UnityEngine;
using Ralritor;

/// <summary>
/// General dialog contains a title, message and up to two options with confirm and cancel events.
/// Should be used for confirmation dialogs that can be many different types but are headed the same.
/// </summary>
public class GeneralDialog : BaseDialog
{
    [SerializeField]
    private UILabel _headerLabel;
    [SerializeField]
    private UILabel _messageLabel;
    [SerializeField]
    private SpriteRenderer _messageTypeIcon;
    [SerializeField]
    private Sprite[] _typeIcons;

    /// <summary>
    /// Attatch these gameobjects to _only_ the holders with text on it. These gameobjects will be positioned depending on whether the
    /// dialog has one or two choises
    /// </summary>
    [SerializeField]
    private UILabel _confirmOptionLabel;
    [SerializeField]
    private UILabel _cancelOptionLabel;

    [SerializeField]
    private Transform _oneButtonLocation;
    [SerializeField]
    private Transform _leftButtonLocation;

    /// <summary>
    /// These setters skip null, so a derived dialog can keep a label's current text; SetText below
    /// assigns without that check.
    /// </summary>
    public string HeaderText { get { return _headerLabel.Text; } protected set { if (value != null) _headerLabel.Text = value; } }
    public string MessageText { get { return _messageLabel.Text; } protected set { if (value != null) _messageLabel.Text = value; } }

    /// <summary>
    /// Each member's int value is also its index into _typeIcons: Confirmation is 0, Notification
    /// is 1 and Warning is 2.
    /// </summary>
    public enum DialogTypes {Confirmation, Notification, Warning}
    #region Factory methods
    public static GeneralDialog ShowDialog(string Header, string Message, DialogTypes DialogType, 
        BaseDialog.InputEvent OnConfirm, string ConfirmText,
        BaseDialog.InputEvent OnCancel = null, string CancelText = null, bool TimedPopup = false,
        float destroyTime = 5.0f)
    {
        GeneralDialog dialog = DialogManager.Instance.CreateDialog<GeneralDialog>();
        dialog.SetText(Header, Message);
        dialog.SetButtons(OnConfirm, ConfirmText, OnCancel, CancelText);
        dialog.SetDialogType(DialogType);

        if (TimedPopup) {
            // The coroutine runs on the dialog itself, so it stops if the dialog's GameObject is
            // destroyed or deactivated before the time runs out.
            dialog.StartCoroutine(dialog.destroyPopupIn(destroyTime));
        }

        return dialog;
    }

    /// <summary>
    /// A null ConfirmText keeps whatever text the confirm label already has, and with no cancel
    /// handler only the centred confirm button shows.
    /// </summary>
    public static GeneralDialog ShowMessageDialog(string Header, string Message, BaseDialog.InputEvent OnConfirm, string ConfirmText = null)
    {
        return ShowDialog(Header, Message, DialogTypes.Notification, OnConfirm, ConfirmText);
    }

    public static GeneralDialog ShowConfirmationDialog(string Header, string Message, BaseDialog.InputEvent OnConfirm, string ConfirmText, BaseDialog.InputEvent OnCancel, string CancelText)
    {
        return ShowDialog(Header, Message, DialogTypes.Confirmation, OnConfirm, ConfirmText, OnCancel, CancelText);
    }

    public static GeneralDialog ShowWarningDialog(string Header, string Message, BaseDialog.InputEvent OnConfirm = null, string ConfirmText = null, BaseDialog.InputEvent OnCancel = null, string CancelText = null)
    {
        return ShowDialog(Header, Message, DialogTypes.Warning, OnConfirm, ConfirmText, OnCancel, CancelText);
    }
   

    public static GeneralDialog ShowTimedMessageDialog(string Header, string Message, float destroyTime)
    {
        // No handlers or texts are passed, so the dialog shows a lone confirm button with its
        // existing label and closes itself after destroyTime seconds.
        return ShowDialog(Header, Message, DialogTypes.Notification, null, null, null, null, true, destroyTime);
    }
    #endregion

    #region Setup methods
    public void SetDialogType(DialogTypes DialogType)
    {
        int index = (int)DialogType;
        // With a two-entry array, Warning (index 2) fails this test, so a warning is logged and
        // the previous sprite stays.
        if (index < _typeIcons.Length)
        {
            _messageTypeIcon.sprite = _typeIcons[index];
        }
        else
            Debug.LogWarning("Icon index for this DialogType's int value of " + index + " is out of bounds");
    }

    public void SetText(string Header, string Message)
    {
        _headerLabel.Text = Header;
        _messageLabel.Text = Message;
    }

    public void SetButtons(BaseDialog.InputEvent OnConfirm, string ConfirmText, BaseDialog.InputEvent OnCancel, string CancelText)
    {
        ConfirmInputEvent = OnConfirm;
        // Null or empty text keeps the label's existing text rather than blanking it; the same
        // holds for the cancel label below.
        if (!string.IsNullOrEmpty(ConfirmText))
            _confirmOptionLabel.Text = ConfirmText;

        CancelInputEvent = OnCancel;
        if (!string.IsNullOrEmpty(CancelText))
            _cancelOptionLabel.Text = CancelText;

        // If there is only one button, then move the button into the centered
        // position
        if (OnCancel == null)
        {
            _confirmOptionLabel.transform.parent = _oneButtonLocation;
            _confirmOptionLabel.transform.localPosition = Vector3.zero;

            _confirmOptionLabel.gameObject.SetActive(true);
            _cancelOptionLabel.gameObject.SetActive(false);
        }
        else // If there are two buttons, move the confirm button into the left position
        {
            _confirmOptionLabel.transform.parent = _leftButtonLocation;
            _confirmOptionLabel.transform.localPosition = Vector3.zero;

            _confirmOptionLabel.gameObject.SetActive(true);
            _cancelOptionLabel.gameObject.SetActive(true);
        }


        // With exactly one player, both icons stop animating and show keyboard if any player uses
        // the keyboard, else controller; with more players the icons are left as they are.
        if (PlayerManager.Instance.Players.Length == 1)
        {
            _confirmOptionLabel.gameObject.GetComponent<InputIcon>().StopAnimation();
            _confirmOptionLabel.gameObject.GetComponent<InputIcon>().InputType =
                (PlayerManager.Instance.AnyPlayersUsingInputType(InputType.Keyboard) == false) ? InputType.Controller : InputType.Keyboard;
            _cancelOptionLabel.gameObject.GetComponent<InputIcon>().StopAnimation();
            _cancelOptionLabel.gameObject.GetComponent<InputIcon>().InputType =
                (PlayerManager.Instance.AnyPlayersUsingInputType(InputType.Keyboard) == false) ? InputType.Controller : InputType.Keyboard;
        }
    }

    protected override void OnInitialised()
    {
        Pop(popDelay: 0.1f);
    }
    #endregion

    #region Input methods

    public override void ConfirmationInput()
    {
        if (ConfirmInputEvent != null)
            ConfirmInputEvent();

        // The dialog closes whether or not a confirm handler was set.
        CloseAction();
    }

    /// <summary>
    /// Without a cancel handler, cancel input runs the confirm handler and closes, so on a
    /// one-button dialog either input acts as confirm.
    /// </summary>
    public override void CancelInput()
    {
        if (CancelInputEvent != null)
        {
            CancelInputEvent();
            CloseAction();
        }
        else
            ConfirmationInput();
    }
    #endregion

    IEnumerator destroyPopupIn(float destroyTime)
    {
        yield return new WaitForSeconds(destroyTime);

        CloseAction();
    }
}
