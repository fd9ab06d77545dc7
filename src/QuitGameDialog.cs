/*
 * ShowDialog creates the dialog and sets the message, the header, the icon and which of three
 * button groups is visible. The confirm and cancel handlers are left for the caller to assign.
 * Confirm runs the confirm handler and then calls CloseAllAction. Cancel runs the base cancel
 * handling and then calls CloseAction.
 */
using UnityEngine;

public class QuitGameDialog : BaseDialog
{
    [SerializeField]
    private UILabel _messageLabel;
    [SerializeField]
    private UILabel _headerLabel;
    [SerializeField]
    private SpriteRenderer _popupIcon;
    [SerializeField]
    private Sprite[] _popupIcons;

    /// <summary>
    /// Each value makes exactly one of the three option GameObjects active in SetExitOptions.
    /// </summary>
    public enum exitOptions { both, justConfirm, justQuit };
    [SerializeField]
    private GameObject _bothQuitOptions;
    [SerializeField]
    private GameObject _justConfirmOption;
    [SerializeField]
    private GameObject _justQuitOption;
    [SerializeField]
    private Ralritor.InputIcon _bothConfirm;
    [SerializeField]
    private Ralritor.InputIcon _bothCancel;
    [SerializeField]
    private Ralritor.InputIcon _confirm;

    /// <summary>
    /// The enum order gives the sprite index (confirm 0, warning 1, notify 2), so _popupIcons must
    /// hold an entry at the index of the value used.
    /// </summary>
    public enum iconSprites { confirm, warning, notify };
    #region Factory methods
    /// <summary>
    /// IconsOnlyInUse defaults to true, so the input icons are fixed to one input type whenever
    /// there is a single local player.
    /// </summary>
    public static QuitGameDialog ShowDialog(string dialogHeaderText, string dialogText, iconSprites dialogIcon, exitOptions cancelOptions = exitOptions.both, bool IconsOnlyInUse = true)
    {
        QuitGameDialog dialog = DialogManager.Instance.CreateDialog<QuitGameDialog>();
        dialog.SetDialogText(dialogText);
        dialog.SetDialogHeaderText(dialogHeaderText);
        dialog.SetDialogIcon(dialogIcon);
        dialog.SetExitOptions(cancelOptions, IconsOnlyInUse);

        return dialog;
    }
    #endregion

    void Start()
    {
        Pop(popDelay: 0.1f);
    }

    protected void SetDialogText(string dialogText)
    {
        _messageLabel.Text = dialogText;
    }

    protected void SetDialogHeaderText(string dialogHeaderText)
    {
        _headerLabel.Text = dialogHeaderText;
    }

    protected void SetDialogIcon(iconSprites icon)
    {
        _popupIcon.sprite = _popupIcons[(int)icon];
    }

    protected void SetExitOptions( exitOptions exitOption, bool IconsOnlyInUse)
    {
        if (exitOption == exitOptions.both)
        {
            _bothQuitOptions.SetActive(true);
            _justConfirmOption.SetActive(false);
            _justQuitOption.SetActive(false);
        }
        else if (exitOption == exitOptions.justConfirm)
        {
            _bothQuitOptions.SetActive(false);
            _justConfirmOption.SetActive(true);
            _justQuitOption.SetActive(false);
        }
        else if (exitOption == exitOptions.justQuit)
        {
            _bothQuitOptions.SetActive(false);
            _justConfirmOption.SetActive(false);
            _justQuitOption.SetActive(true);
        }

        // The type is keyboard when any player uses the keyboard, else controller; all three icons
        // are set even when their option group is hidden.
        if (IconsOnlyInUse && PlayerManager.Instance.NumberOfLocalPlayers() == 1)
        {
            _bothConfirm.StopAnimation();
            _bothConfirm.InputType =
                (PlayerManager.Instance.AnyPlayersUsingInputType(Ralritor.InputType.Keyboard) == false) ? Ralritor.InputType.Controller : Ralritor.InputType.Keyboard;
            _bothCancel.StopAnimation();
            _bothCancel.InputType =
                (PlayerManager.Instance.AnyPlayersUsingInputType(Ralritor.InputType.Keyboard) == false) ? Ralritor.InputType.Controller : Ralritor.InputType.Keyboard;
            _confirm.StopAnimation();
            _confirm.InputType =
                (PlayerManager.Instance.AnyPlayersUsingInputType(Ralritor.InputType.Keyboard) == false) ? Ralritor.InputType.Controller : Ralritor.InputType.Keyboard;
        }
    }

    /// <summary>
    /// This override is empty because all setup is done by the factory's setter calls.
    /// </summary>
    protected override void OnInitialised()
    {
    }

    #region Input methods
    
    public override void ConfirmationInput()
    {
        // The handler is called directly, and the factory does not set it, so the caller must
        // assign ConfirmInputEvent before confirm input can arrive.
        ConfirmInputEvent();

        CloseAllAction();
    }

    public override void CancelInput()
    {
        base.CancelInput();

        CloseAction();

    }

    #endregion
}
