using System;
using UnityEngine;

public class UIMenuItem : MonoBehaviour
{
	public Action<UIMenuItem> OnUsed;
    public Func<bool> EnabledCheck;

	public virtual bool IsEnabled
    {
        get
        {
            // Without a custom check, an item counts as enabled only when something listens to
            // OnUsed.
            return EnabledCheck == null ? OnUsed != null : EnabledCheck.Invoke();
        }
    }

	/// <summary>
	/// Select this instance. Implement in each case.
	/// </summary>
	public virtual void Select()
	{
	}

	/// <summary>
	/// Deselect this instance. Implement in each case.
	/// </summary>
	public virtual void Deselect()
	{
	}

	/// <summary>
	/// Use this instance. Implement in each case.
	/// </summary>
	public virtual void Use()
	{
		if (OnUsed != null)
		{
			OnUsed(this);
		}
	}
}
