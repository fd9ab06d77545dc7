/*
 * Runs a fire tag round where one character at a time holds the role, marked by a display object
 * parented to them. AssignActivePlayer moves the display, swaps the status from the old holder to
 * the new one, restarts the timer and broadcasts the change when online. A melee hit by the holder
 * passes the role to the victim. Every secondsPerScoring seconds everyone outside the holder's
 * side gains points, so only the holder's side falls behind.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Overrule.GameTypes
{
    [Serializable]
    public class HotPotato : BaseGameType
    {
        /// <summary>
        /// Character holding the role; it stays null only until the first assignment in Setup.
        /// </summary>
        private PlayerCharacter current;

        private GameObject display;

        private float timeSinceAssignment;

        public static string GameTypeName = "Fire Tag";

        public static string GameTypeHandle = "FireTag";

        public int secondsPerScoring = 1;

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

        public HotPotato()
        {
            this.PointsValue = 1;
        }

        /// <summary>
        /// Lets the caller choose the first holder; it repeats the other Setup's steps instead of
        /// calling it, since that one picks a random holder.
        /// </summary>
        public void Setup(Level level, PlayerCharacter startingPlayer)
        {
            base.Setup(level);

            foreach (var playerCharacter in ManualSingleton<GameplayManager>.Instance.PlayerCharacters)
            {
                playerCharacter.OnDamage += player_OnDamage;
            }

            this.SpawnDisplay();
            // display has to be set by SpawnDisplay's callback by this point, because
            // AssignActivePlayer parents it to the holder.
            this.UsedGameObjects.Add(display.gameObject);
            this.AssignActivePlayer(startingPlayer);
        }

        public override void Setup(Level level)
        {
            base.Setup(level);

            foreach (var playerCharacter in ManualSingleton<GameplayManager>.Instance.PlayerCharacters)
            {
                playerCharacter.OnDamage += player_OnDamage;
            }

            // Random.Range with ints excludes the upper bound, so any index into PlayerCharacters
            // can be chosen.
            var startingPlayer = ManualSingleton<GameplayManager>.Instance.PlayerCharacters[Random.Range(0, ManualSingleton<GameplayManager>.Instance.PlayerCharacters.Length)];

            this.SpawnDisplay();
            this.UsedGameObjects.Add(this.display.gameObject);
            this.AssignActivePlayer(startingPlayer);
        }

        public void AssignActivePlayer(PlayerCharacter pc)
        {
            ManualSingleton<SoundManager>.Instance.Play("SwitchManOnFire", SoundManager.Channel.FX);

            // Resetting the timer gives the new holder a full interval before the next payout.
            this.timeSinceAssignment = 0;

            if (this.current != null)
            {
                // The old holder's status goes before the new holder receives it, so the fire tag
                // status is on one character at a time.
                this.current.RemovePlayerStatus();
            }

            this.current = pc;
            this.display.transform.parent = this.current.transform;
            this.display.transform.localPosition = Vector3.zero;

            if (ManualSingleton<NetworkManager>.Instance.isOnline)
            {
                NetworkPlayer networkPlayer = ((RemotePlayer)this.current.Player).networkPlayer;
                // AllBuffered makes peers that join later also receive the latest assignment.
                this.display.networkView.RPC("RPCAssignActivePlayer", RPCMode.AllBuffered, current.Player.Name, networkPlayer);
            }

            // A holder still respawning gets the display's renderers hidden; a living one shows them.
            var renderers = this.display.GetComponentsInChildren<Renderer>(true);
            foreach (var renderer in renderers)
            {
                renderer.enabled = !pc.InRespawn;
            }

            this.current.AddPlayerStatus();
        }

        public override void PlayerDisconnectedMitigation(PlayerCharacter playerCharacter)
        {
            if (current == playerCharacter)
            {
                // Starts equal to the leaving holder so the loop below draws at least once,
                // redrawing until another character comes up; that needs at least one other
                // character in PlayerCharacters.
                PlayerCharacter newHolder = current;

                // choose a new player that isn't the one disconnecting
                while (newHolder == this.current)
                {
                    newHolder = ManualSingleton<GameplayManager>.Instance.PlayerCharacters[Random.Range(0, ManualSingleton<GameplayManager>.Instance.PlayerCharacters.Length)];
                }

                // Assign that player to be the new one
                this.AssignActivePlayer(newHolder);
            }
        }

        public override BasePlayerStatus GetModifiedPlayerStatus()
        {
            var gameplaySettings = ManualSingleton<Config>.Instance.GamePlaySettings;

            // Holder status: melee allowed, ranged off, cannot be blocked, with speed and strength
            // multipliers from the gameplay config.
            return new BasePlayerStatus(true, false, false, gameplaySettings.FireTagSpeedMultiplier, gameplaySettings.FireTagStrengthMultiplier);
        }

        private void player_OnDamage(PlayerCharacter dmgDealer, PlayerCharacter dmgReceiver, float damageAmount, DamageTypes damageType)
        {
            // Only the holder tags, and only with melee; there is no team check, so a teammate hit
            // this way becomes the holder too.
            if (dmgDealer == this.current)
            {
                if (damageType == DamageTypes.Melee)
                {
                    this.AssignActivePlayer(dmgReceiver);
                }
            }
        }

        public void SpawnDisplay()
        {
            ManualSingleton<PrefabFactory>.Instance.Spawn(
                "HotPotato",
                go =>
                {
                    this.display = go;
                },
                null,
                RPCMode.Others);
        }

        public override void LateUpdate()
        {
            base.LateUpdate();

            this.timeSinceAssignment += Time.deltaTime;

            // Strictly greater than, so with secondsPerScoring 1 the first payout comes on the
            // first frame after a full second has passed.
            if (this.timeSinceAssignment > this.secondsPerScoring)
            {
                this.AwardOthersScore(this.current);
                // Subtracting keeps the overshoot, so payouts average one per interval whatever
                // the frame rate.
                this.timeSinceAssignment -= this.secondsPerScoring;
            }
        }

        public override void Cleanup()
        {
            base.Cleanup();

            // current is a character and not one of the used objects, so it is still there after
            // base.Cleanup has run.
            this.current.RemovePlayerStatus();

            foreach (var playerCharacter in ManualSingleton<GameplayManager>.Instance.PlayerCharacters)
            {
                playerCharacter.OnDamage -= player_OnDamage;
            }
        }
    }
}
