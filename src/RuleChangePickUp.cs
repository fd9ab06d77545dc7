/*
 * A world card carrying one rule change, with a label showing its localised name and a mesh that
 * spins and sways each frame. Server trigger callbacks decide collection: a player entering with a
 * full hand hears a refusal sound, while a player standing on the card with a free slot has it
 * added and selected, and the pickup then destroys itself. Online, RPCPlaySound repeats each sound
 * on other peers.
 */
using UnityEngine;

public class RuleChangePickUp : NetworkMonoBehaviour {
	/// <summary>
	/// The mesh spins 180 degrees per second around y, one turn every 2 s. It sways up to 20
	/// degrees either way on z, with a period of 2π/8, about 0.79 s.
	/// </summary>
	private const float spinRate = 180f;
	private const float maxYaw = 20f;
	private const float yawAnimRate = 8f;

	private BaseRuleChange _ruleChange;
	/// <summary>
	/// Set before destruction, so repeated trigger callbacks cannot hand out the same card twice.
	/// </summary>
	private bool _collected = false;

	[SerializeField] private UILabel label;
	[SerializeField] private Transform meshTransform;

	public BaseRuleChange RuleChange {
		get { return _ruleChange; }
		set { 
			_ruleChange = value;
			label.Text = Ralritor.Localisation.LocalisedText( _ruleChange.Name );
		}
	}

	private bool showContents = true;
	public bool ShowContents {
		get { return showContents; }
		set { 
			showContents = value;
			label.gameObject.SetActive( showContents );
		}
	}

	public void SetText( string text ) {
		label.Text = text;
	}

	protected override void OnTriggerEnterServer(Collider other) {
		// Reacts only when the hand is exactly full; collection happens in OnTriggerStayServer.
		if( !_collected && other.GetComponent<PlayerCharacter>( ) && other.GetComponent<PlayerCharacter>( ).RuleChangeCount == ManualSingleton<GameplayManager>.Instance.Settings.MaxRuleChangeSlots ) {
			ManualSingleton<SoundManager>.Instance.Play( "CantPickUpCard", SoundManager.Channel.FX, SoundManager.PlaybackFlags.None, null, string.Empty );
			
			if( ManualSingleton<NetworkManager>.Instance.isOnline ) {
				networkView.RPC( "RPCPlaySound", RPCMode.Others, "CantPickUpCard" );
			}
		}
	}

	protected override void OnTriggerStayServer(Collider other) {
		// Stay repeats while overlapping, so a player who frees a slot while standing here
		// collects the card then.
		if( !_collected && other.CompareTag("Player") ) {
			PlayerCharacter pc = other.GetComponent<PlayerCharacter>();
            if (pc.RuleChangeCount < ManualSingleton<GameplayManager>.Instance.Settings.MaxRuleChangeSlots)
            {
                ManualSingleton<PrefabFactory>.Instance.Spawn("CollectCard", transform.position);

                ManualSingleton<SoundManager>.Instance.Play("PickUpCard", SoundManager.Channel.FX, SoundManager.PlaybackFlags.None, null, string.Empty);

                if (ManualSingleton<NetworkManager>.Instance.isOnline)
                {
                    networkView.RPC("RPCPlaySound", RPCMode.Others, "PickUpCard");
                }
                
                _collected = true;
                pc.AddAndSelect(RuleChange);
     
                DestroyGameobject();
            }
		}
	}
	
	protected override void UpdateAll ( ) {
		Vector3 targetAngles = meshTransform.rotation.eulerAngles;
		targetAngles.z = Mathf.Sin( Time.timeSinceLevelLoad * yawAnimRate ) * maxYaw;
		targetAngles.y += spinRate * Time.deltaTime;
		meshTransform.rotation = Quaternion.Euler( targetAngles );
	}

	[RPC]
	private void RPCPlaySound( string soundHandle ) {
		ManualSingleton<SoundManager>.Instance.Play( soundHandle, SoundManager.Channel.FX, SoundManager.PlaybackFlags.None, null, string.Empty );
	}
}
