/*
 * Scores kills in a deathmatch: Setup subscribes to each character's damage event and Cleanup
 * unsubscribes the same handler, so the two run as a pair over the character list. A lethal hit by
 * another character awards the dealer, while a lethal hit on yourself deducts from your own score.
 */
using System;

namespace Overrule.GameTypes
{
    [Serializable]
    public class Deathmatch : BaseGameType
    {
        public static string GameTypeName = "Deathmatch";

        public static string GameTypeHandle = "Deathmatch";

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

        public Deathmatch()
        {
            this.PointsValue = 10;
        }

        public override void Setup(Level level)
        {
            base.Setup(level);

            foreach (var playerCharacter in ManualSingleton<GameplayManager>.Instance.PlayerCharacters)
            {
                playerCharacter.OnDamage += player_OnDamage;
            }
        }

        /// <summary>
        /// Damage that takes the last of the receiver's health is lethal and scores.
        /// </summary>
        private void player_OnDamage(PlayerCharacter dmgDealer, PlayerCharacter dmgReceiver, float damageAmount, DamageTypes damageType)
        {
            // Compares the receiver's health with the incoming amount, so with 20 health a
            // 20-point hit counts as a kill and a 19-point hit does not.
            if (dmgReceiver.Health <= damageAmount)
            {
                if (dmgDealer == dmgReceiver)
                {
                    this.DeductPlayerScore(dmgDealer.Player);
                }
                else
                {
                    this.AwardPlayerScore(dmgDealer.Player);
                }
            }
        }

        public override void Cleanup()
        {
            base.Cleanup();

            foreach (var playerCharacter in ManualSingleton<GameplayManager>.Instance.PlayerCharacters)
            {
                // Removing the same method group detaches the handler that Setup attached, so no
                // scoring happens after the round ends.
                playerCharacter.OnDamage -= player_OnDamage;
            }
        }

        public override void LateUpdate()
        {
        }
    }
}
