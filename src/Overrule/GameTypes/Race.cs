/*
 * Scores a race by keeping one checkpoint object alive for the round and moving it after each
 * reach. Setup spawns it at a random or given spawn point and wires up OnCheckpointReached. That
 * handler awards the player a point and calls MoveCheckpoint, which picks the next spawn by the
 * configured track type. When online, position changes go to other machines as a buffered RPC.
 */
using UnityEngine;
using System;

namespace Overrule.GameTypes
{
    [Serializable]
    public class Race : BaseGameType
    {
        public static string GameTypeName = "Race";
        public static string GameTypeHandle = "Race";

        public override string Name
        {
            get { return GameTypeName; }
        }

        public override string Handle
        {
            get { return GameTypeHandle; }
        }

        /// <summary>
        /// checkpointIndex indexes Level.RaceCheckpointSpawns at the checkpoint's current spot;
        /// checkpoint is the single spawned object that MoveCheckpoint relocates.
        /// </summary>
        int checkpointIndex = 0;
        RaceCheckpoint checkpoint;

        public enum Track
        {
            Forward = 0, Backward = 1, Random = 2
        }

        public Race()
        {
            PointsValue = 1;
        }

        /// <summary>
        /// Starts at a chosen spawn instead of a random one; startIndex must lie within
        /// RaceCheckpointSpawns.
        /// </summary>
        public void Setup(Level level, int startIndex)
        {
            base.Setup(level);

            Transform checkpointTransform = Level.RaceCheckpointSpawns[startIndex];
            checkpointIndex = startIndex;

            SpawnCheckpoint(checkpointTransform.position, OnCheckpointReached);
        }
        
        public override void Setup(Level level)
        {
            base.Setup(level);

            //Spawn Initial Checkpoint
            checkpointIndex = UnityEngine.Random.Range(0, Level.RaceCheckpointSpawns.Length);
            
            // The integer Random.Range excludes its upper bound, so the index above is always a
            // valid spawn.
            Transform checkpointTransform = Level.RaceCheckpointSpawns[checkpointIndex];

            SpawnCheckpoint(checkpointTransform.position, OnCheckpointReached);
        }

        void OnCheckpointReached(Player player)
        {
            AwardPlayerScore(player);
            
            MoveCheckpoint();
        }

        #region Spawn Overloads
        public void SpawnCheckpoint(Vector3 Position, RaceCheckpoint.OnCheckpointReachedHandler OnCheckpointReached = null)
        {
            // The spawn callback fills the checkpoint field, subscribes the handler and records
            // the object in UsedGameObjects; MoveCheckpoint needs that field to be set.
            ManualSingleton<PrefabFactory>.Instance.Spawn("RaceCheckpoint", delegate(GameObject go)
            {
                checkpoint = go.GetComponent<RaceCheckpoint>();
                checkpoint.OnCheckpointReached += OnCheckpointReached;
                checkpoint.transform.parent = ManualSingleton<GameplayManager>.Instance.RoundObjectStorage;
                checkpoint.transform.position = Position;

                UsedGameObjects.Add(checkpoint.gameObject);
            }, "ParentToStorage", RPCMode.Others, Position);
        }
        #endregion

        #region Methods
        void MoveCheckpoint()
        {
            switch (ManualSingleton<GameplayManager>.Instance.Settings.RaceTrackType)
            {
                case Track.Forward:
                    // Forward wraps to the start: with 5 spawns, index 4 becomes 0.
                    checkpointIndex++;
                    if (checkpointIndex >= Level.RaceCheckpointSpawns.Length)
                        checkpointIndex = 0;
                    break;
                case Track.Backward:
                    // Backward wraps to the end: with 5 spawns, index 0 becomes 4.
                    checkpointIndex--;
                    if (checkpointIndex < 0)
                        checkpointIndex = Level.RaceCheckpointSpawns.Length - 1;
                    break;
                case Track.Random:
                    int checkpointIndexCurrent = this.checkpointIndex;

                    // Rerolls until the new index differs from the current one, so the checkpoint
                    // always moves.
                    do
                    {
                        checkpointIndexCurrent = UnityEngine.Random.Range(0, Level.RaceCheckpointSpawns.Length);
                    } while (checkpointIndexCurrent == this.checkpointIndex);

                    this.checkpointIndex = checkpointIndexCurrent;
                    break;
                default:
                    Debug.LogError("No track type specified for Race checkpoints circuit");
                    break;
            }
            
            checkpoint.transform.position = Level.RaceCheckpointSpawns[checkpointIndex].position;

            if(ManualSingleton<NetworkManager>.Instance.isOnline)
            {
                // Buffered so that clients joining later place the checkpoint at its latest spot.
                checkpoint.networkView.RPC("SetPosition", RPCMode.OthersBuffered, checkpoint.transform.position);
            }
        }

        public override void Cleanup()
        {
            base.Cleanup();
        }

        public override void LateUpdate()
        {
            base.LateUpdate();
        }
        #endregion
    }
}
