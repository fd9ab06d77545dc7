using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Persists across level loads unless DestroyOnLevelLoad is set, so its banks stay loaded.
/// </summary>
[AddComponentMenu("Ralritor/Sound Bank Mounter")]
public class SoundBankMounter : MonoBehaviour
{
	// This is by default un-checked, meaning that we won't destroy the banks on a level load.
	// This is what we want for banks which are common to several levels (e.g. all the FX level-loaded banks).
	// However, it doesn't play well with multiple simultaneous instances of the component, which would each destroy
	// the others' banks. To fix this, we can relax that for banks that obviously aren't common to more than one level
	// (e.g. all the mission VO banks).
	public bool DestroyOnLevelLoad = false;

	public List<string> BanksToMount = new List<string>(); 

	/// <summary>
	/// Banks load once here; a persistent mounter never unloads them.
	/// </summary>
	public void Start()
	{
		if( !DestroyOnLevelLoad )
			DontDestroyOnLoad( gameObject );
		foreach( string bankName in BanksToMount )
			SoundManager.Instance.LoadEventBank( bankName );
	}
	
	public void OnDestroy()
	{
		// Only per-level mounters unload their banks, when the next level load destroys them.
		if( DestroyOnLevelLoad )
			foreach( string bankName in BanksToMount )
				SoundManager.Instance.UnloadEventBank( bankName );
	}
}
