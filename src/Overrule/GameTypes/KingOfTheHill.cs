/*
 * Runs a king of the hill round with a single hill that moves between the level's hill spawns.
 * Setup picks a random spawn, spawns the hill scaled for the player count and, once the spawn
 * callback has set the hill, attaches a countdown to it that calls MoveHill every hillDuration
 * seconds. MoveHill picks a different spawn, moves the hill through a buffered RPC on a server or
 * directly when offline, and restarts the countdown. Points come from the hill's capture event,
 * which awards the capturing player.
 */
using System;

using UnityEngine;

using Random = UnityEngine.Random;

namespace Overrule.GameTypes
{
    [Serializable]
    public class KingOfTheHill : BaseGameType
    {
        public static string GameTypeName = "King Of The Hill";

        public static string GameTypeHandle = "KingOfTheHill";

        /// <summary>
        /// Index of the spawn the hill is on, kept so MoveHill can pick a different one.
        /// </summary>
        private int hillIndex;

        private CountdownTimer hillTimer;

        private Hill hill;

        public float hillDuration = 10f;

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

        public KingOfTheHill()
        {
            this.PointsValue = 1;
        }

        public override void Setup(Level level)
        {
            base.Setup(level);

            this.hillIndex = Random.Range(0, this.Level.HillSpawns.childCount);
            var spawn = this.Level.HillSpawns.GetChild(this.hillIndex);
            this.SpawnHill(spawn.position, GetHillScale(spawn), OnPointsCaptured);

            // The hill is set only if the spawn callback has already run; without it the hill is
            // neither tracked for cleanup nor given a timer.
            if (this.hill != null)
            {
                this.UsedGameObjects.Add(this.hill.gameObject);
                this.hillTimer = CountdownTimer.AddTo(this.hill.gameObject, this.hillDuration, MoveHill);
                this.hillTimer.Begin();
            }
        }

        private Vector3 GetHillScale(Transform spawn)
        {
            float smallHillMultiplier = 0.85f;
            float mediumHillMultiplier = 1f;
            float largeHillMultiplier = 1.15f;

            Vector3 updatedHillScale = new Vector3();
            // Player counts other than 2, 3 or 4 keep the small multiplier, the same as a 2-player
            // game.
            float hillMultiplier = smallHillMultiplier;

            int numPlayers = ManualSingleton<GameplayManager>.Instance.PlayerCharacters.Length;
            switch (numPlayers)
            {
                case 2:
                    hillMultiplier = smallHillMultiplier;
                    break;
                case 3:
                    hillMultiplier = mediumHillMultiplier;
                    break;
                case 4:
                    hillMultiplier = largeHillMultiplier;
                    break;
            }

            updatedHillScale.x = spawn.localScale.x * (hillMultiplier);
            // Height grows 1.5 times as much as width: a spawn scaled (2, 2, 1) becomes (1.7,
            // 2.55, 1) with 2 players, (2, 3, 1) with 3 and (2.3, 3.45, 1) with 4.
            updatedHillScale.y = spawn.localScale.y * (hillMultiplier * 1.5f);

            updatedHillScale.z = spawn.localScale.z;
            
            return updatedHillScale;
        }

        /// <summary>
        /// This overload spawns the KOTHEdit prefab and sets no scale; Setup uses the scaled
        /// overload below.
        /// </summary>
        public void SpawnHill(Vector3 Position, Hill.OnPointsCapturedHandler OnPointsCaptured = null)
        {
            ManualSingleton<PrefabFactory>.Instance.Spawn(
                "KOTHEdit",
                go =>
                {
                    this.hill = go.GetComponent<Hill>();
                    this.hill.OnPointsCaptured += OnPointsCaptured;
                    
                    this.hill.transform.parent = ManualSingleton<GameplayManager>.Instance.RoundObjectStorage;
                    this.hill.transform.position = Position;
                },
                "ParentToStorage",
                RPCMode.Others);
        }

        public void SpawnHill(Vector3 Position, Vector3 Scale, Hill.OnPointsCapturedHandler OnPointsCaptured = null)
        {
            ManualSingleton<PrefabFactory>.Instance.Spawn(
                "KOTH",
                go =>
                {
                    this.hill = go.GetComponent<Hill>();
                    this.hill.OnPointsCaptured += OnPointsCaptured;

                    this.hill.transform.parent = ManualSingleton<GameplayManager>.Instance.RoundObjectStorage;
                    this.hill.transform.position = Position;
                    this.hill.transform.localScale = Scale;
                },
                "ParentToStorage",
                RPCMode.Others);
        }

        private void MoveHill()
        {
            int newIndex = this.hillIndex;

            // Rerolls until the index differs from the current spawn, so the hill always moves
            // somewhere new.
            do
            {
                newIndex = Random.Range(0, this.Level.HillSpawns.childCount);
            }
            while (newIndex == this.hillIndex);

            this.hillIndex = newIndex;

            // The server moves the hill for every peer with a buffered RPC, so late joiners see
            // its latest spot; offline the transform is set directly. A connected client only
            // updates its local hillIndex.
            if (Network.isServer)
            {
                var netView = this.hill.networkView;
                netView.RPC(
                    "SetPositionOfArea",
                    RPCMode.AllBuffered,
                    this.Level.HillSpawns.GetChild(this.hillIndex).position);

                // Restarting the countdown here is what keeps the hill moving every hillDuration
                // seconds.
                this.hillTimer.ResetTo(this.hillDuration);
            }
            else if ((Network.connections == null) || (Network.connections.Length <= 0))
            {
                this.hill.transform.position = this.Level.HillSpawns.GetChild(this.hillIndex).position;
                this.hillTimer.ResetTo(this.hillDuration);
            }
        }

        private void OnPointsCaptured(Player player)
        {
            this.AwardPlayerScore(player);
        }

        public override void Cleanup()
        {
            base.Cleanup();
        }

        public override void LateUpdate()
        {
            base.LateUpdate();
        }
    }
}
