/*
 * Runs a ball and hoops round. Setup spawns one ball at a random oddball spawn and a hoop at each
 * hoop spawn, and a ball passing through a hoop scores for whoever last touched it. Capturing the
 * ball gives the holder the status from GetModifiedPlayerStatus, with melee and ranged turned off
 * and speed taken from the ball, plus a carry animation; a melee hit on the holder hands the ball
 * to the attacker, and the ranged callback throws it. LateUpdate keeps the ball on a living holder
 * and drops it when the holder has no health or is gone.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Overrule.GameTypes
{
    [Serializable]
    public class Hoops : BaseGameType
    {
        public static string GameTypeName = "Shoot'n Hoops";

        public static string GameTypeHandle = "Hoops";

        private Ball ball;

        private Hoop[] hoops;

        public override string Name
        {
            get
            {
                return GameTypeName;
            }
        }

        public override string Handle
        {
            get
            {
                return GameTypeHandle;
            }
        }

        public Hoops()
        {
            this.PointsValue = 5;
        }

        public override void Setup(Level level)
        {
            base.Setup(level);

            // Random.Range with int arguments excludes the maximum, so any child index from 0 to
            // childCount - 1 can be picked.
            SpawnBall(level.OddballSpawns.GetChild(Random.Range(0, level.OddballSpawns.childCount)).position);
            // The ball field is read straight after SpawnBall, so this line needs the spawn
            // callback to have already set it.
            this.UsedGameObjects.Add(this.ball.gameObject);

            var allHoopSpawns = level.GetAllHoopSpawns();
            this.hoops = new Hoop[allHoopSpawns.Length];

            for (int i = 0; i < allHoopSpawns.Length; i++)
            {
                // A per-iteration copy of i, so each callback fills and positions its own hoop
                // slot.
                int index = i;
                ManualSingleton<PrefabFactory>.Instance.Spawn(
                    "Hoop",
                    (go =>
                    {
                        this.hoops[index] = go.GetComponent<Hoop>();
                        this.hoops[index].OnBallPassedThrough += Hoop_OnBallPassedThrough;

                        this.hoops[index].SetupHoop(allHoopSpawns[index].position);

                        this.UsedGameObjects.Add(this.hoops[index].gameObject);
                    }),
                    "SetupHoop",
                    RPCMode.Others,
                    allHoopSpawns[index].position);
            }

            foreach (var playerCharacter in ManualSingleton<GameplayManager>.Instance.PlayerCharacters)
            {
                playerCharacter.OnDamage += player_OnDamage;
            }
        }

        private void Hoop_OnBallPassedThrough(Ball ball)
        {
            this.AwardPlayerScore(ball.LastTouchedBy.Player);
        }

        private void player_OnDamage(PlayerCharacter dmgDealer, PlayerCharacter dmgReceiver, float damageAmount, DamageTypes damageType)
        {
            // Only a melee hit on the current holder steals the ball, and the attacker captures it
            // directly; other damage types leave it with the holder.
            if (dmgReceiver == this.ball.Holder)
            {
                if (damageType == DamageTypes.Melee)
                {
                    // Layer 2 weight and the SwagBag flag are the pair OnBallCaptured turns on, so
                    // both are turned off before the status is removed and the ball changes hands.
                    dmgReceiver.Animator.SetLayerWeight(2, 0);
                    dmgReceiver.Animator.SetBool("SwagBag", false);

                    dmgReceiver.RemovePlayerStatus();

                    this.ball.CaptureBy(dmgDealer);
                }
            }
        }

        public void SpawnBall(Vector3 Position)
        {
            ManualSingleton<PrefabFactory>.Instance.Spawn(
                "Ball",
                (go =>
                {
                    this.ball = go.GetComponent<Ball>();
                    this.ball.OnCaptured += OnBallCaptured;

                    this.ball.SetupBall(Position);
                }),
                "SetupBall",
                RPCMode.Others,
                Position);
        }

        private void OnBallCaptured(PlayerCharacter playerCharacter)
        {
            playerCharacter.AddPlayerStatus();
            playerCharacter.CharacterCombat.BreakMelee();

            ManualSingleton<SoundManager>.Instance.Play("SwagBagPickUp", SoundManager.Channel.FX);

            playerCharacter.Animator.SetLayerWeight(2, 1);
            playerCharacter.Animator.SetBool("SwagBag", true);
        }

        public override BasePlayerStatus GetModifiedPlayerStatus()
        {
            // Holder status: melee and ranged off, blockable, speed from the ball's
            // MovementModifier, normal strength, and OnHolderRanged as the ranged callback.
            return new BasePlayerStatus(false, false, true, this.ball.MovementModifier, 1f, this.OnHolderRanged);
        }

        private void OnHolderRanged(PlayerCharacter playerCharacter)
        {
            ManualSingleton<SoundManager>.Instance.Play("SwagBagThrow", SoundManager.Channel.FX);

            playerCharacter.Animator.SetLayerWeight(2, 0);
            playerCharacter.Animator.SetBool("SwagBag", false);

            // The status is removed before ReleaseToWorld, while ball.Holder still refers to the
            // thrower.
            this.ball.Holder.RemovePlayerStatus();
            this.ball.ReleaseToWorld();

            var ballRigidbody = this.ball.rigidbody;
            ballRigidbody.isKinematic = false;
            // Throw velocity is 5 times the facing plus the thrower's horizontal speed, with a
            // fixed upward 5; DirectionInX 1 and HorizontalVelocity 2 give (7, 5, 0).
            ballRigidbody.velocity = new Vector3(playerCharacter.CharacterMovement.DirectionInX * 5 + playerCharacter.CharacterMovement.HorizontalVelocity, 5, 0);
        }

        public override void LateUpdate()
        {
            base.LateUpdate();

            if (this.ball.IsCaptured)
            {
                // The implicit bool test on a Unity object is false once it is destroyed, so this
                // branch also catches a holder that no longer exists.
                if (this.ball.Holder && this.ball.Holder.HasHealth)
                {
                    this.ball.SyncPosition();
                }
                else
                {
                    // The holder is cached because ReleaseToWorld may clear Holder, and the toss
                    // still needs its movement. A holder that is gone has no status or movement.
                    var holder = this.ball.Holder;
                    if (holder)
                    {
                        holder.RemovePlayerStatus();
                    }
                    this.ball.ReleaseToWorld();

                    var ballRigidbody = this.ball.rigidbody;
                    ballRigidbody.isKinematic = false;
                    ballRigidbody.velocity = Vector3.zero;
                    // Zeroing, sleeping and waking the body clears leftover motion before the drop
                    // velocity is set.
                    ballRigidbody.Sleep();
                    ballRigidbody.WakeUp();
                    // The drop is gentler than a throw: facing plus horizontal speed with an
                    // upward 3, or straight up when no holder is left.
                    ballRigidbody.velocity = holder ? new Vector3(holder.CharacterMovement.DirectionInX + holder.CharacterMovement.HorizontalVelocity, 3, 0) : new Vector3(0, 3, 0);
                }
            }
        }

        public override void Cleanup()
        {
            // Clears the holder's status and carry pose while the ball still exists, before the
            // base class destroys it.
            if (this.ball.Holder != null)
            {
                this.ball.Holder.RemovePlayerStatus();
                this.ball.Holder.Animator.SetLayerWeight(2, 0);
                this.ball.Holder.Animator.SetBool("SwagBag", false);
            }

            foreach (var playerCharacter in ManualSingleton<GameplayManager>.Instance.PlayerCharacters)
            {
                playerCharacter.OnDamage -= player_OnDamage;
            }

            // base.Cleanup comes last so the ball and its Holder are still usable in the steps
            // above.
            base.Cleanup();
        }
    }
}
