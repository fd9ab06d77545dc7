using System;
using UnityEngine;

public class UIMenu : MonoBehaviour
{
	/// <summary>
	/// The items contained within this menu.
	/// </summary>
	[SerializeField]
	protected UIMenuItem[] Items;

	/// <summary>
	/// The current item index.
	/// </summary>
	protected int _currentItemIndex;

	/// <summary>
	/// Go to the next item in the list.
	/// </summary>
	public void NextItem()
	{
		int oldIndex = _currentItemIndex;

		_currentItemIndex++;

		// Wraps from the last item back to the first; with one item the index does not change, so
		// there is no tick and no reselect.
		if (_currentItemIndex >= Items.Length)
		{
			_currentItemIndex = 0;
		}

		if (oldIndex != _currentItemIndex)
		{
			SoundManager.Instance.Play("MenuTick", SoundManager.Channel.FX );

			Items[oldIndex].Deselect();
			Items[_currentItemIndex].Select();
		}
	}

	/// <summary>
	/// Go to the previous item in the list.
	/// </summary>
	public void PreviousItem()
	{
		int oldIndex = _currentItemIndex;

		_currentItemIndex--;

		// Wraps from the first item to the last.
		if (_currentItemIndex < 0)
		{
			_currentItemIndex = Items.Length - 1;
		}

		if (oldIndex != _currentItemIndex)
		{
			SoundManager.Instance.Play("MenuTick", SoundManager.Channel.FX );

			Items[oldIndex].Deselect();
			Items[_currentItemIndex].Select();
		}
	}

	/// <summary>
	/// Activates the currently selected item.
	/// </summary>
	/// <returns>True if activation succeeded.</returns>
	public bool ActivateSelectedItem()
	{
		// Disabled items are not used, and false tells the caller nothing happened.
		if (Items[_currentItemIndex].IsEnabled)
		{
			Items[_currentItemIndex].Use();
			return true;
		}

		return false;
	}

	/// <summary>
	/// Gets the current item.
	/// </summary>
	public UIMenuItem CurrentItem
	{
		get { return Items[_currentItemIndex]; }
	}

	/// <summary>
	/// Selects the item at the provided index.
	/// </summary>
	/// <param name="index">Index.</param>
	public int HighlightItem(int index)
	{
        // Ticks even when the index does not change.
        SoundManager.PlaySound("MenuTick", null, string.Empty, SoundManager.Channel.FX);

        Items[_currentItemIndex].Deselect();
		// Out-of-range indices clamp to the nearest end rather than wrapping.
		_currentItemIndex = Mathf.Clamp(index, 0, Items.Length - 1);
		Items[_currentItemIndex].Select();

		return _currentItemIndex;
	}
}
