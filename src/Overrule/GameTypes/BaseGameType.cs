/*
 * Defines the shared lifecycle and scoring helpers for round rules: a round calls Setup with the
 * level, LateUpdate each frame, and Cleanup at its end. Subclasses register spawned objects in
 * UsedGameObjects so Cleanup can destroy them, with Network.Destroy on a server or plain Destroy
 * when offline with no connections; a connected client destroys nothing. The score helpers read
 * the team mode and PointValue from the GameplayManager singleton and give or take points from one
 * player, their team, or everyone else. GetModifiedPlayerStatus and PlayerDisconnectedMitigation
 * are hooks that change nothing by default.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Overrule.GameTypes
{
    [Serializable]
    public abstract class BaseGameType
    {
        public abstract string Handle
        {
            get;
        }

        public abstract string Name
        {
            get;
        }

        /// <summary>
        /// Each subclass constructor sets its own value here, while the score helpers below award
        /// GameplayManager's PointValue rather than this field.
        /// </summary>
        public int PointsValue = 1;

        /// <summary>
        /// Objects spawned for the round that Cleanup must destroy; subclasses add to it, often
        /// from inside spawn callbacks.
        /// </summary>
        protected List<GameObject> UsedGameObjects = new List<GameObject>();
        protected Level Level;
        protected GameplayManager Gameplay;

        public virtual void Setup(Level level)
        {
            this.Level = level;
        }

        public virtual void Cleanup()
        {
            // A server destroys through the network so clients drop their copies too, and the
            // offline branch uses local Destroy. A client connected to a server falls through both
            // branches and leaves removal to the server.
            if (Network.isServer)
            {
                foreach (var usedGameObject in this.UsedGameObjects)
                {
                    Network.Destroy(usedGameObject);
                }
            }
            else if ((Network.connections == null) || (Network.connections.Length <= 0))
            {
                foreach (var usedGameObject in this.UsedGameObjects)
                {
                    UnityEngine.Object.Destroy(usedGameObject);
                }
            }
        }

        public virtual void PlayerDisconnectedMitigation(PlayerCharacter playerCharacter)
        {
        }

        /// <summary>
        /// Null means the game type imposes no special status; overrides return a new
        /// BasePlayerStatus on each call.
        /// </summary>
        public virtual BasePlayerStatus GetModifiedPlayerStatus()
        {
            return null;
        }

        protected void AwardPlayerScore(Player player)
        {
            // In a team game every member of the player's team gets the points, so one capture
            // scores for the whole team.
            if (ManualSingleton<GameplayManager>.Instance.IsTeamGame)
            {
                foreach (var playerCharacter in ManualSingleton<GameplayManager>.Instance.GetPlayerTeam(player))
                {
                    playerCharacter.AwardScore(ManualSingleton<GameplayManager>.Instance.PointValue);
                }
            }
            else
            {
                var playerCharacter = ManualSingleton<GameplayManager>.Instance.GetPlayerCharacter(player);
                playerCharacter.AwardScore(ManualSingleton<GameplayManager>.Instance.PointValue);
            }
        }

        protected void AwardOthersScore(PlayerCharacter player)
        {
            if (ManualSingleton<GameplayManager>.Instance.IsTeamGame)
            {
                // Everyone outside the given character's team scores, while that team, the
                // character included, gets nothing. With teams 1 and 2 and the character on team
                // 1, only team 2 members score.
                var team = ManualSingleton<GameplayManager>.Instance.GetPlayerTeamNumber(player);

                foreach (var playerCharacter in ManualSingleton<GameplayManager>.Instance.PlayerCharacters)
                {
                    if (team != ManualSingleton<GameplayManager>.Instance.GetPlayerTeamNumber(playerCharacter))
                    {
                        playerCharacter.AwardScore(ManualSingleton<GameplayManager>.Instance.PointValue);
                    }
                }
            }
            else
            {
                foreach (var playerCharacter in ManualSingleton<GameplayManager>.Instance.PlayerCharacters)
                {
                    if (playerCharacter != player)
                    {
                        playerCharacter.AwardScore(ManualSingleton<GameplayManager>.Instance.PointValue);
                    }
                }
            }
        }

        protected void DeductPlayerScore(Player player)
        {
            if (ManualSingleton<GameplayManager>.Instance.IsTeamGame)
            {
                foreach (var playerCharacter in ManualSingleton<GameplayManager>.Instance.GetPlayerTeam(player))
                {
                    int value;

                    // The deduction is capped at the player's current score so it stops at zero:
                    // with PointValue 10 and Score 4 the change is -4, and with Score 15 it is
                    // -10. In team games the cap comes from the given player's score and is
                    // applied to every teammate.
                    if (ManualSingleton<GameplayManager>.Instance.PointValue > player.Score)
                    {
                        value = -player.Score;
                    }
                    else
                    {
                        value = -ManualSingleton<GameplayManager>.Instance.PointValue;
                    }

                    playerCharacter.AwardScore(value);
                }
            }
            else
            {
                int value;

                if (ManualSingleton<GameplayManager>.Instance.PointValue > player.Score)
                {
                    value = -player.Score;
                }
                else
                {
                    value = -ManualSingleton<GameplayManager>.Instance.PointValue;
                }

                var playerCharacter = ManualSingleton<GameplayManager>.Instance.GetPlayerCharacter(player);
                playerCharacter.AwardScore(value);
            }
        }

        public virtual void LateUpdate()
        {
        }
    }
}
