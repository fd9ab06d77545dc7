/// <summary>
/// Tab group switched with the shoulder buttons: right bumper to the next tab, left to the previous.
/// </summary>
public class UIBasicTabGroup : UITabGroup
{
	/// <summary>
	/// Shows the current tab and hides the rest.
	/// </summary>
	void Start()
	{
		if (Tabs != null)
		{
			for (int i = 0; i < Tabs.Length; i++)
			{
				if (i == CurrentTabIndex)
				{
					Tabs[i].Select();
				}
				else
				{
					Tabs[i].Deselect();
				}
			}
		}
	}

	/// <summary>
	/// Called each frame by the owner while the group has the input.
	/// </summary>
	public void ProcessInput()
	{
		if (ManualSingleton<Ralritor.InputManager>.Instance.GetButtonDown("ContextRB"))
		{
			SelectNext();
		}
		else if (ManualSingleton<Ralritor.InputManager>.Instance.GetButtonDown("ContextLB"))
		{
			SelectPrevious();
		}
	}
}
