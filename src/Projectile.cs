/*
 * Moves a projectile along x at the configured ranged speed and explodes it on contact. Offline,
 * each copy moves and tests itself. Online, the server advances it, records timestamped positions
 * and sends them out. Every peer, server included, then draws it at a delayed time from those
 * records. Only the server tests hits, and the explosion reaches others by RPC. setView must run
 * before ConfigureLocal, which rotates the view.
 */
using UnityEngine;
using Ralritor;

public class Projectile : NetworkMonoBehaviour {
	[SerializeField] private LayerMask _mask;
    private Transform 			_view;
	private NetworkPlayer 		_ownerNetworkPlayer;
	private PlayerCharacter 	_ownerPlayerCharacter;

	private NetworkSettings _networkSettings;

	/// <summary>
	/// Newest-first position history; _filledStateCount says how many slots hold data.
	/// </summary>
	private const int _stateCount = 30;
	private State [] _states = new State[_stateCount];
	
	private int _direction;
	/// <summary>
	/// Seconds after spawn during which touching the owner is not a hit.
	/// </summary>
	private float _ignoreOwnCollisionTime = 0.25f;

	private bool _canCollideWithOwner = false;
	private bool _destroyed = false;

	private double _lastSendTime;

	private float _timeRemainingInIgnoreOwnCollision;

	private class State {
		
		public double time;
		public Vector3 position;
		
		public State(double time, Vector3 position) {
			this.time       = time;
			this.position   = position;	
		}
	}
	
	public void setView(Transform view) {
		_view           = view;
	}

	protected override void AwakeAll() {
		_networkSettings = ManualSingleton<Config>.Instance.NetworkSettings;
		_timeRemainingInIgnoreOwnCollision = _ignoreOwnCollisionTime;
	}
	
	public void ConfigureLocal(int direction, PlayerCharacter ownerPlayerCharacter, NetworkPlayer ownerNetworkPlayer) {
		_direction = direction;
		// A direction of 1 gives a yaw of 90 degrees and -1 gives -90; the same sign multiplies
		// the speed along x.
		_view.eulerAngles = new Vector3(0f, _direction * 90, 0f);
		_ownerPlayerCharacter = ownerPlayerCharacter;
		_ownerNetworkPlayer = ownerNetworkPlayer;
	}
	
	private int _filledStateCount = 0;
	
	/// <summary>
	/// Keeps newest-first order; a state not newer than index 0 (late or duplicate packet) is
	/// dropped and not counted.
	/// </summary>
	private void saveState(double time, Vector3 position) {
		State newState = new State(time,position);
		if(_filledStateCount == 0) {
			_states[0] = newState;
		}
		else if(newState.time > _states[0].time) { // new state is newer
			for(int i = _states.Length-1; i > 0; --i) {
				_states[i] = _states[i-1];
			}
			_states[0] = newState;
		}
		else {
			return;
		}
		
		_filledStateCount = Mathf.Min(_filledStateCount + 1,_states.Length);
	}
	
	protected override void UpdateAll() {
		_timeRemainingInIgnoreOwnCollision -= Time.deltaTime;

		// When paused online, the else branch below runs instead, where the scaled deltaTime is
		// zero.
		if(ManualSingleton<NetworkManager>.Instance.isOnline && Time.timeScale > 0.0f) {
			if( !_destroyed ) {
				if(_server) {
					// interpolateFromSavedPositions moves the transform to a delayed position
					// every frame, so the server restarts from its newest state; otherwise it
					// would advance from that lagging point.
					if(_states[0] != null) {
						transform.position = _states[0].position;
					}
					transform.position += new Vector3(_direction, 0f, 0f) * ManualSingleton<Config>.Instance.RangedSettings._projectileSpeed * Time.deltaTime;
					saveState(Network.time,transform.position);

					// At 20 packets per second, a position is sent at most every 0.05 s of network
					// time, while a state is still saved every frame.
					if(Network.time >= _lastSendTime + (1d/_networkSettings.packetsSendPersecond)) {
						_lastSendTime = Network.time;
						networkView.RPC("RPCUpdateTransform", RPCMode.Others, transform.position);
					}	
				}
				
				interpolateFromSavedPositions();
				if (_server) {
					if( checkCollisions() ) {
						Explode();
					}
				}
			}
			
		}
		else {
			transform.position += new Vector3(_direction, 0f, 0f) * ManualSingleton<Config>.Instance.RangedSettings._projectileSpeed * Time.deltaTime;

			if( !_destroyed ) {
				if( checkCollisions() ) {
					Explode();
				}
			}
		}
	}
	
	private void interpolateFromSavedPositions () {
		// Render time is Network.time minus forcedInterpolationDelay. The scan runs newest to
		// oldest for the first state at or before render time, or the oldest held, and lerps
		// toward the next newer one. With delay 0.1 at 10.0 and states at 9.96, 9.93 and 9.88, it
		// lerps from 9.88 to 9.93 with t = 0.02/0.05 = 0.4. Lerp clamps t, so running out of
		// states holds at the oldest.
		if(_states[0] != null && _states[0].time >= Network.time - _networkSettings.forcedInterpolationDelay) { // we have newer positions to interpolate towards!		
			for( int i = 0; i < _filledStateCount; ++i ) { // check through the states to find the pair we need to interpolate between
				if(_states[i] != null) {
					if(_states[i].time <= Network.time - _networkSettings.forcedInterpolationDelay || i == _filledStateCount-1) {
						// interpolate between i-1 and i
						State finish	= _states[Mathf.Max(i-1, 0)];
						State begin		= _states[i];
						
						double lengthFromTo = finish.time - begin.time;
						double currentPoint = 0;
						
						currentPoint = (Network.time - _networkSettings.forcedInterpolationDelay - begin.time) / lengthFromTo;
						
						Vector3 currentPosition = Vector3.Lerp(begin.position, finish.position, (float)currentPoint);
						transform.position = currentPosition;
						break;
					}
				}
			}
		}	
		else { // we don't have new ones to interpolate towards, so extrapolate
			if(_states[0] != null) {
				// The newest state is pushed forward by the render-time gap, capped at
				// maxExtrapolationTime; with no state, the transform is left alone.
				double timeSinceLast = (Network.time - _networkSettings.forcedInterpolationDelay) - _states[0].time;
				
				if(timeSinceLast > _networkSettings.maxExtrapolationTime) {
					timeSinceLast = _networkSettings.maxExtrapolationTime;
				}
				
				transform.position = _states[0].position;
				transform.position += new Vector3(_direction, 0f, 0f) * ManualSingleton<Config>.Instance.RangedSettings._projectileSpeed * (float)timeSinceLast;
			}
		}
	}
	
	private bool checkCollisions() {	
		if( !_destroyed ) {
			// The first overlapping collider that is solid, is not this projectile's own and is on
			// a colliding layer decides the result.
			Collider[] colliders = Physics.OverlapSphere(transform.position, GetComponent<SphereCollider>().radius,_mask);
			foreach (Collider c in colliders) {
				if(!(Physics.GetIgnoreLayerCollision(c.gameObject.layer,gameObject.layer)) && c.collider != collider && !c.isTrigger){
					// Inside the grace window the owner blocks the whole check, even if another
					// collider also overlaps; a shot bounced back may hit its owner at once.
					if ( c.collider == _ownerPlayerCharacter.collider && !_canCollideWithOwner && _timeRemainingInIgnoreOwnCollision >= 0.0f ) {
						return false;
					} else {
						// A projectile that is hit explodes too, so two shots that meet destroy
						// each other.
						if ( c.gameObject.GetComponent<Projectile>( ) ) {
							c.gameObject.GetComponent<Projectile>().Explode();
						}
						return true;
					}
				}
			}
		}
		
		return false;
	}

	protected override void OnCollisionEnterAll ( Collision collision ) {
		if ( collision.gameObject.GetComponent<ReflectingWall>( ) ) {
			Debug.Log( "Collided with reflecting wall" );
			_direction *= -1;
			_view.eulerAngles = new Vector3(0f, _direction * 90, 0f);
			// After a bounce, the owner can be hit even within the grace window.
			_canCollideWithOwner = true;
		}
	}

	private void Explode( ) {
		// The guard makes damage, effects and destruction happen only once.
		if( !_destroyed ) {
			_destroyed = true;

			PlayerCharacter[] playerCharacters = ManualSingleton<GameplayManager>.Instance.PlayerCharacters;

			float blastRadius = ManualSingleton<Config>.Instance.RangedSettings._maxBlastRadius;
			float maxBlastDamage = ManualSingleton<Config>.Instance.RangedSettings._maxBlastDamage;
			            
			foreach (PlayerCharacter playerChar in playerCharacters) {
				if ( !playerChar.InRespawn ) {
					Vector3 dist = playerChar.transform.position - transform.position;
					if (dist.magnitude <= blastRadius) {
						// Damage falls linearly with distance, plus a 0.5 offset: with radius 4
						// and max 20, distance 0 deals 22.5 and distance 4 deals 2.5.
						float damage = (blastRadius + 0.5f - dist.magnitude ) / blastRadius * maxBlastDamage;
						if (playerChar.Equals (_ownerPlayerCharacter)) {
							playerChar.CharacterCombat.ReceiveRangedAttack (_ownerPlayerCharacter, damage, transform.position);
						} else {
							// For everyone but the owner, the blast origin is placed 10 units back
							// along the flight direction.
							playerChar.CharacterCombat.ReceiveRangedAttack (_ownerPlayerCharacter, damage, transform.position - new Vector3 (_direction * 10, 0f, 0f));
						}
					}
				}
			}
						
			CreateExplosion();
	
			if(ManualSingleton<NetworkManager>.Instance.isOnline) {
				// Buffered, so peers that join later also play the effect.
				networkView.RPC("RPCCreateExplosion", RPCMode.OthersBuffered);
			}

			DestroyGameobject();
		}
	}
	private void CreateExplosion() {
		
		ManualSingleton<PrefabFactory>.Instance.SpawnLocal("Explosion", transform.position, Quaternion.identity, delegate(GameObject go) {
			go.transform.eulerAngles = _direction * new Vector3(0f,0f,90f);
		});
		 
		ManualSingleton<SoundManager>.Instance.Play("Explosion", SoundManager.Channel.FX, SoundManager.PlaybackFlags.None, null, string.Empty);
	}

	[RPC]
    public void RPCConfigure(int direction, NetworkPlayer ownerNetworkPlayer, string playerName) {
		_ownerNetworkPlayer = ownerNetworkPlayer;
		_ownerPlayerCharacter = ManualSingleton<GameplayManager>.Instance.GetPlayerCharacter( ManualSingleton<PlayerManager>.Instance.GetRemotePlayer( ownerNetworkPlayer, playerName ) );

		ManualSingleton<PrefabFactory>.Instance.SpawnLocal(string.Format( "Ranged{0}", _ownerPlayerCharacter.Player.CharacterDefinition.Handle ), transform.position, Quaternion.identity, delegate(GameObject projectile) {
			projectile.transform.parent = transform;
			setView(projectile.transform);
			ConfigureLocal( direction, _ownerPlayerCharacter, Network.player );
		});
	}
	
	[RPC]
	void RPCUpdateTransform(Vector3 syncPosition, NetworkMessageInfo info) {
		// Uses the sender's timestamp so that states line up with Network.time; saveState drops
		// late or duplicate packets.
		saveState(info.timestamp,syncPosition);
	}
	
	[RPC]
	private void RPCCreateExplosion() {
		CreateExplosion();
	}
}
