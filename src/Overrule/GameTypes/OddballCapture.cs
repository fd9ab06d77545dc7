/*
 * A game type in which players score by holding a single oddball. Setup spawns the ball at a
 * random child of the level's OddballSpawns, along with a spawn effect. A capture removes that
 * effect, restarts the scoring timer and gives the holder a status whose melee and ranged
 * callbacks route to holder attacks and throws. LateUpdate scores for the holder's player every
 * secondsPerScoring seconds, keeps the ball snapped to a living holder, and tosses it loose when
 * the holder loses health. Cleanup and disconnect mitigation make the holder drop it.
 */
namespace Overrule.GameTypes
{
	using UnityEngine;

	[System.Serializable]
	public class OddballCapture : BaseGameType
	{
		private GameObject _oddballSpawn;

		private Oddball oddball;
		private float timeCaptured;
		public int secondsPerScoring = 1;

		public OddballCapture()
		{
			this.PointsValue = 1;
		}

		public static string GameTypeName = "Swag Bag";
		public static string GameTypeHandle = "SwagBag";
		public override string Name { get { return OddballCapture.GameTypeName; } }
		public override string Handle { get { return OddballCapture.GameTypeHandle; } }

		public override void Setup(Level level)
		{
			base.Setup(level);

			// Integer Random.Range excludes its maximum, so any child index from 0 to childCount -
			// 1 can be chosen.
			this.SpawnOddBall(level.OddballSpawns.GetChild(Random.Range(0, level.OddballSpawns.childCount)).position);
			this.UsedGameObjects.Add(this.oddball.gameObject);
		}

		public void SpawnOddBall(Vector3 Position)
		{
			ManualSingleton<PrefabFactory>.Instance.Spawn("Oddball",
				(go) =>
				{
					this.oddball = go.GetComponent<Oddball>();
					// The capture handler is only attached once the spawn callback delivers the
					// object.
					this.oddball.OnCaptured += this.OnOddballCaptured;
					this.oddball.SetupOddball(Position);
				},
				"SetupOddball",  RPCMode.Others, Position
				);

			ManualSingleton<PrefabFactory>.Instance.Spawn("SwagBagSpawnEffect", Position,
				(go) =>
				{
					this._oddballSpawn = go;
					this._oddballSpawn.transform.parent = ManualSingleton<GameplayManager>.Instance.RoundObjectStorage;
					this.UsedGameObjects.Add(this._oddballSpawn);
				});
		}

		public void ResetOddball()
		{
			Debug.Log("reset oddball");

			this.oddball.transform.position = this.Level.OddballSpawns.GetChild(Random.Range(0, this.Level.OddballSpawns.childCount)).position;
			this.oddball.transform.rotation = Quaternion.identity;

			// The ball is frozen at its new spawn point by clearing velocity, making it kinematic
			// and putting it to sleep.
			Rigidbody rb = this.oddball.rigidbody;
			rb.velocity = Vector3.zero;
			rb.isKinematic = true;
			rb.Sleep();

			ManualSingleton<PrefabFactory>.Instance.Spawn("SwagBagSpawnEffect", oddball.transform.position,
				(go) =>
				{
					this._oddballSpawn = go;
					this._oddballSpawn.transform.parent = ManualSingleton<GameplayManager>.Instance.RoundObjectStorage;
					this.UsedGameObjects.Add(this._oddballSpawn);
				});
		}

		private void OnOddballCaptured(PlayerCharacter playerCharacter)
		{
			if (this._oddballSpawn)
			{
                if (ManualSingleton<NetworkManager>.Instance.isOnline)
                {
                    Network.Destroy(this._oddballSpawn);
                }
                else
                {
                    Object.Destroy(this._oddballSpawn);
                }
			}
			// A new holder must hold for a full interval before scoring.
			this.timeCaptured = 0;

			playerCharacter.AddPlayerStatus();
			playerCharacter.CharacterCombat.BreakMelee();
		}

		public override void PlayerDisconnectedMitigation(PlayerCharacter playerCharacter)
		{
			if (oddball.Holder == playerCharacter)
			{
				oddball.DropOddball();
			}
		}

		public override BasePlayerStatus GetModifiedPlayerStatus()
		{
			GameplaySettings settings = ManualSingleton<Config>.Instance.GamePlaySettings;
			return new BasePlayerStatus(false, false, true, settings.SwagBagSpeedMultiplier, settings.SwagBagStrengthMultiplier,
						this.OnHolderMelee,
						this.OnHolderRanged
						);
		}

		private void OnHolderMelee(PlayerCharacter playerCharacter, bool buttonDown)
		{
			if (buttonDown && ManualSingleton<GameplayManager>.Instance.IsMeleeEnabled)
			{
				CharacterCombat cc = playerCharacter.GetComponent<CharacterCombat>();
				cc.HoldingObjectMelee();
			}
		}

		private void OnHolderRanged(PlayerCharacter playerCharacter)
		{
			if (oddball == null)
			{
				// Falls back to a scene search when oddball was never set on this instance.
				oddball = Object.FindObjectOfType<Oddball>();
			}
			oddball.ThrowOddball();
		}

		public override void LateUpdate()
		{
			base.LateUpdate();

			if (oddball.IsCaptured)
			{
				timeCaptured += Time.deltaTime;
				// With secondsPerScoring 1, a timer at 1.02 scores once and keeps 0.02, so there
				// is at most one score per frame.
				if (timeCaptured > this.secondsPerScoring)
				{
					AwardPlayerScore(oddball.Holder.Player);
					this.timeCaptured -= this.secondsPerScoring;
				}
				if (oddball.HolderObject != null && oddball.Holder.HasHealth)
				{
					oddball.SyncPosition();
				}
				else if (oddball.Holder != null && !oddball.Holder.HasHealth)
				{
					// The holder is read before DropOddball so its movement can still shape the
					// toss.
					PlayerCharacter formerOwner = oddball.Holder;

					oddball.DropOddball();

					Rigidbody rb = this.oddball.rigidbody;
					rb.isKinematic = false;
					rb.velocity = Vector3.zero;
					rb.Sleep();
					rb.WakeUp();

					// Example: DirectionInX 1 and HorizontalVelocity 4 give a velocity of (5, 3,
					// 0), always with 3 upward and none in depth.
					rb.velocity = new Vector3(formerOwner.CharacterMovement.DirectionInX + formerOwner.CharacterMovement.HorizontalVelocity, 3.0f, 0); 

				}
			}
		}

		private void OnPointsCaptured(Player player)
		{
			AwardPlayerScore(player);
		}

		public override void Cleanup()
		{
			// The destroy flag is set before any drop, and base.Cleanup runs last.
			this.oddball.ReadyForDestroy = true;
			if (oddball.Holder != null)
			{
				oddball.DropOddball();
			}
			base.Cleanup();
		}
	}
}
