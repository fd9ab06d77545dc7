/*
 * Created through ShowDialog, the dialog disables both pause menus on initialisation and
 * re-enables the one that matches the gameplay manager's type. It then forwards navigation and
 * confirm input to that menu, and it closes when the menu raises OnMenuClosed.
 */
using UnityEngine;
/// <summary>
/// Pause dialog shows the single player or multiplayer pause menu and passes input on to it.
/// </summary>
public class PauseGameDialog : BaseDialog
{
    [SerializeField]
    private PauseMenu _singleplayerMenu;
    [SerializeField]
    private PauseMenu _multiplayerMenu;

    private PauseMenu _pauseMenu;
    #region Factory methods
    public static PauseGameDialog ShowDialog()
    {
        return DialogManager.Instance.CreateDialog<PauseGameDialog>();
    }
    #endregion

    void Start()
    {
        Pop(popDelay: 0.1f);
    }

    protected override void OnInitialised()
    {
        _singleplayerMenu.gameObject.SetActive(false);
        _multiplayerMenu.gameObject.SetActive(false);


        // SinglePlayerGameplayManager or any subclass of it picks the single-player menu; every
        // other manager type gets the multiplayer menu.
        _pauseMenu = GameplayManager.Instance is SinglePlayerGameplayManager ? _singleplayerMenu : _multiplayerMenu;

        _pauseMenu.gameObject.SetActive(true);
       
        _pauseMenu.OnMenuClosed += closeMenu;
    }

    
    #region Input methods
    public override void NextItem()
    {
        _pauseMenu.NextItem();
    }

    public override void PreviousItem()
    {
        _pauseMenu.PreviousItem();
    }

    public override void ConfirmationInput()
    {
        _pauseMenu.ActivateSelectedItem();
    }

    public override void CancelInput()
    {
        // Cancel is routed through the menu's resume handler rather than closing the dialog
        // directly.
        _pauseMenu.OnResumeSelected(null);
    }

    private void closeMenu()
    {
        // The base cancel handling runs first, and then the dialog closes.
        base.CancelInput();

        CloseAction();
    }
    #endregion
}
