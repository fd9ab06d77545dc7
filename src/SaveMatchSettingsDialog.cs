/*
 * The dialog works in one of two modes: confirming an overwrite of an existing match setting, or
 * typing a name for a new one, with only the matching hierarchy active. The factory seeds the text
 * input and picks the starting mode, and SetResultHandlers wires the callbacks. While in overwrite
 * mode, any device pressing ContextX switches to new-name mode. Confirm ends text capture, reports
 * the chosen action and closes; cancel also ends capture and closes.
 */
using UnityEngine;

public class SaveMatchSettingsDialog : BaseDialog
{
    public System.Action<string> OnNameEntered;
    public System.Action OnOverwriteConfirmed;

    [SerializeField]
    private TextMesh _inputTextMesh;
    [SerializeField]
    private GameObject _overwriteHierarchy;
    [SerializeField]
    private GameObject _saveNewHierarchy;
    [SerializeField]
    private TextMesh _overwriteMessage;

    private bool _isSavingNew;
    private string _inputName = string.Empty;


    #region Factory methods
    public static SaveMatchSettingsDialog ShowDialog(string originalName, string overwritePrefix, bool hasSettingToOverwrite, int customSettingsCount)
    {
        SaveMatchSettingsDialog dialog = DialogManager.Instance.CreateDialog<SaveMatchSettingsDialog>();
        // The default name is the prefix followed by one more than the existing count, so with 3
        // custom settings the number appended is 4.
        overwritePrefix = overwritePrefix + (customSettingsCount + 1);
        dialog.SetInputStringDefault(overwritePrefix);
        dialog.SetHasOverwriteOption(hasSettingToOverwrite, originalName);
        return dialog;
    }
    #endregion

    void Start()
    {
        Pop(popDelay: 0.1f);
    }
   
    public override bool UpdateInput()
    {
        if(_isSavingNew)
        {
            // In new-name mode the typed text is copied into the label every frame.
            _inputName = Environment.StringInput.GetString();
            _inputTextMesh.text = _inputName;
        }
        else
        {
            // Every connected device is polled, so any player can switch from overwrite to
            // entering a new name.
            for(int i = 0; i < InControl.InputManager.Devices.Count; i++)
            {
                // To swap from overwrite to save new
                if(Ralritor.InputManager.Instance.GetButtonDown("ContextX", InControl.InputManager.Devices[i].SortOrder))
                {
                    SetIsSavingNew(true);
                }
            }
        }

        return false;
    }

    protected override void OnInitialised()
    {
        Environment.StringInput.BeginCapture(_inputName);
        _inputTextMesh.text = Environment.StringInput.GetString();
    }

    public void SetInputStringDefault(string value)
    {
        Environment.StringInput.SetString(value);
    }

    private void ConfirmOverwrite()
    {
        if (OnOverwriteConfirmed != null)
            OnOverwriteConfirmed();
    }

    public override void ConfirmationInput()
    {
        // Both branches end capture and close with CloseDialog; only the callback that runs
        // differs.
        if (_isSavingNew == false)
        {
            Environment.StringInput.EndCapture();
            ConfirmOverwrite();
            CloseDialog();
        }
        else
        {
            Environment.StringInput.EndCapture();

            if (OnNameEntered != null)
                OnNameEntered(_inputName);

            CloseDialog();
        }
    }

    public void SetHasOverwriteOption(bool overwrite, string settingName)
    {
        SetIsSavingNew(!overwrite);
        // The text mesh's own text serves as the format template, and the filled-in result
        // replaces it.
        _overwriteMessage.text = string.Format(_overwriteMessage.text, settingName);
    }

    public void SetResultHandlers(System.Action<string> OnSaveNew, System.Action OnOverwriteConfirmed, InputEvent Cancel)
    {
        OnNameEntered = OnSaveNew;
        this.OnOverwriteConfirmed = OnOverwriteConfirmed;
        CancelInputEvent = Cancel;
    }

    private void SetIsSavingNew(bool isSavingNew)
    {
        _isSavingNew = isSavingNew;
        _overwriteHierarchy.SetActive(!_isSavingNew);
        _saveNewHierarchy.SetActive(_isSavingNew);
    }

    public override void CancelInput()
    {
        // Text capture begins when the dialog opens, in either mode, so it is ended here too.
        Environment.StringInput.EndCapture();

        // The base cancel handling runs only when a cancel handler was given, but the dialog
        // closes either way.
        if(CancelInputEvent != null)
            base.CancelInput();
        
        CloseAction();
    }
}
