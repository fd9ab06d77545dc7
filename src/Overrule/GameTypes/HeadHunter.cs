/*
 * Runs a head hunter round built around a spawned scalp tracker. Setup spawns the tracker and
 * hooks each character's damage event; a lethal hit on a character that still has health gives the
 * killer a scalp when the killer also has health and, in team games, is on another team, and it
 * clears the victim's scalps. Every second LateUpdate awards each character one score award per
 * scalp held, so scalps pay out steadily until their holder is killed.
 */
using System;

using UnityEngine;

namespace Overrule.GameTypes
{
    [Serializable]
    public class HeadHunter : BaseGameType
    {
        public static string GameTypeName = "Head Hunter";

        public static string GameTypeHandle = "HeadHunter";

        public HeadhunterScalpTraker _headhunterScalpTraker;

        private float _timeUntilScore;

        /// <summary>
        /// Seconds between payouts; the countdown carries its leftover time into the next interval.
        /// </summary>
        private float _scoreTime = 1f;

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

        public HeadHunter()
        {
            this.PointsValue = 5;
        }

        public override void Setup(Level level)
        {
            base.Setup(level);

            this.spawnScalpTraker();

            foreach (var playerCharacter in ManualSingleton<GameplayManager>.Instance.PlayerCharacters)
            {
                playerCharacter.OnDamage += player_OnDamage;
            }

            // Starts the countdown full so the first payout comes one interval after Setup.
            this._timeUntilScore = this._scoreTime;
        }

        private void spawnScalpTraker()
        {
            ManualSingleton<PrefabFactory>.Instance.Spawn(
                "HeadhunterScalpTraker",
                go =>
                {
                    this._headhunterScalpTraker = go.GetComponent<HeadhunterScalpTraker>();

                    this.UsedGameObjects.Add(this._headhunterScalpTraker.gameObject);
                },
                "ParentToStorage",
                RPCMode.Others);
        }

        private void player_OnDamage(PlayerCharacter dmgDealer, PlayerCharacter dmgReceiver, float damageAmount, DamageTypes damageType)
        {
            if (dmgReceiver.Health <= damageAmount)
            {
                // Only a receiver that still reports HasHealth counts; the dealer must also have
                // health to earn a scalp, but the victim's scalps are reset either way.
                if (dmgReceiver.HasHealth)
                {
                    if (dmgDealer.HasHealth)
                    {
                        if (ManualSingleton<GameplayManager>.Instance.IsTeamGame)
                        {
                            if (ManualSingleton<GameplayManager>.Instance.GetPlayerTeamNumber(dmgDealer) != ManualSingleton<GameplayManager>.Instance.GetPlayerTeamNumber(dmgReceiver))
                            {
                                this._headhunterScalpTraker.AddScalp(dmgDealer);
                            }
                        }
                        else
                        {
                            this._headhunterScalpTraker.AddScalp(dmgDealer);
                        }
                    }

                    // The victim loses every scalp on any counted lethal hit, team kills included.
                    this._headhunterScalpTraker.ResetScalps(dmgReceiver);
                }
            }
        }

        public int GetScalpNumber(PlayerCharacter pc)
        {
            // Without a tracker reference the method searches the scene for one to use on later
            // calls and reports 0 for this one.
            if (this._headhunterScalpTraker == null)
            {
                this._headhunterScalpTraker = UnityEngine.Object.FindObjectOfType<HeadhunterScalpTraker>();

                return 0;
            }

            return this._headhunterScalpTraker.GetScalpNumber(pc);
        }

        public override void Cleanup()
        {
            base.Cleanup();

            foreach (var playerCharacter in ManualSingleton<GameplayManager>.Instance.PlayerCharacters)
            {
                playerCharacter.OnDamage -= player_OnDamage;
            }
        }

        public override void LateUpdate()
        {
            this._timeUntilScore -= Time.deltaTime;

            if (this._timeUntilScore <= 0f)
            {
                foreach (var player in ManualSingleton<GameplayManager>.Instance.PlayerCharacters)
                {
                    // Each scalp triggers a separate award, so a character with 3 scalps and
                    // PointValue 5 gains 15 a second, and in team games each award goes to the
                    // whole team.
                    for (var i = 0; i < this._headhunterScalpTraker.GetScalpNumber(player); i++)
                    {
                        this.AwardPlayerScore(player.Player);
                    }
                }

                // Adding the interval instead of resetting keeps the frame overshoot: if the timer
                // reaches -0.02, the next payout comes after 0.98 seconds.
                this._timeUntilScore += this._scoreTime;
            }
        }
    }
}
