using UnityEngine;

/// <summary>
/// Base class for a group of tabs.
/// </summary>
public abstract class UITabGroup : MonoBehaviour
{

	[SerializeField] protected UITab[] Tabs;

	[SerializeField] protected int	CurrentTabIndex;
						
	/// <summary>
	/// Wraps past the last tab to the first. With a single tab the index does not change, so
	/// nothing is deselected or reselected.
	/// </summary>
	public void SelectNext()
	{
		if ( Tabs != null )
		{
			int oldIndex = CurrentTabIndex;
			++CurrentTabIndex;
			if ( CurrentTabIndex >= Tabs.Length )
			{
				CurrentTabIndex = 0;
			}

			if ( oldIndex != CurrentTabIndex )
			{
				Tabs[oldIndex].Deselect();
				Tabs[CurrentTabIndex].Select();
			}
		}
	}
						
	/// <summary>
	/// Wraps below zero to the last tab; an empty array leaves the index at 0, as SelectNext does.
	/// </summary>
	public void SelectPrevious()
	{
		if ( Tabs != null )
		{
			int oldIndex = CurrentTabIndex;
			--CurrentTabIndex;
			if ( CurrentTabIndex < 0 )
			{
				CurrentTabIndex = Mathf.Max( Tabs.Length - 1, 0 );
			}

			if ( oldIndex != CurrentTabIndex )
			{
				Tabs[oldIndex].Deselect();
				Tabs[CurrentTabIndex].Select();
			}
		}
	}
}
