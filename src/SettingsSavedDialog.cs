/// <summary>
/// Notice that the settings were saved, opened by the settings screen after Apply; OK or Cancel
/// closes it.
/// </summary>
public class SettingsSavedDialog : BaseDialog
{
	protected override void OnInitialised()
	{
		Pop(popDelay: 0.1f);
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
