/*
 * Runs a domination round: Setup allocates slots for three areas, asks the level for that many
 * spawn points and spawns a DominationArea prefab at each. Each area reports the player it credits
 * through its award event, which this class turns into AwardPlayerScore. Spawned areas join
 * UsedGameObjects so the base Cleanup removes them.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Overrule.GameTypes
{
    [Serializable]
    public class Domination : BaseGameType
    {
        public static string GameTypeName = "Domination";

        public static string GameTypeHandle = "Domination";

        private DominationArea[] areas;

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

        public Domination()
        {
            this.PointsValue = 5;
        }

        private int numberOfAreas = 3;

        public override void Setup(Level level)
        {
            base.Setup(level);

            // The array has to exist before SpawnAreas, whose loop length comes from it rather
            // than from the spawn list, so Spawns needs at least as many entries.
            areas = new DominationArea[numberOfAreas];

            this.SpawnAreas(level.GetUniqueDominationSpawns(numberOfAreas), Domination_OnAreaAwardPoints);
        }

        public void SpawnAreas(Transform[] Spawns, DominationArea.OnAreaAwardPointsHandler OnAreaAwardPoints = null)
        {
            for (int i = 0; i < areas.Length; i++)
            {
                // Copying i gives each spawn callback its own index; a for loop shares one
                // variable, so capturing i would let any callback that runs after the loop
                // advances read a later value.
                int index = i;
                ManualSingleton<PrefabFactory>.Instance.Spawn(
                    "DominationArea",
                    (go =>
                    {
                        areas[index] = go.GetComponent<DominationArea>();
                        // Adding a null handler does nothing, so areas spawned without one award
                        // no points through this class.
                        areas[index].OnAreaAwardPoints += OnAreaAwardPoints;

                        areas[index].transform.parent = ManualSingleton<GameplayManager>.Instance.RoundObjectStorage;
                        areas[index].transform.position = Spawns[index].position;

                        this.UsedGameObjects.Add(areas[index].gameObject);
                    }),
                    "ParentToStorage",
                    RPCMode.Others);
            }
        }

        private void Domination_OnAreaAwardPoints(Player player)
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
