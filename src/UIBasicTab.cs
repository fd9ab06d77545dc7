/// <summary>
/// A tab shown when selected and hidden when deselected; hiding deactivates it, so a hidden tab
/// takes no input.
/// </summary>
public class UIBasicTab : UITab
{
	public override void Select()
	{
		gameObject.SetActive(true);
	}

	public override void Deselect()
	{
		gameObject.SetActive(false);
	}
}
