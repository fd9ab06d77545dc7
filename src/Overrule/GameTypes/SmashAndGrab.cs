/*
 * Scores coin collection: each coin picked up adds a point and is counted per character in coins,
 * and hits knock coins loose again. Setup registers every character at zero and subscribes to
 * their damage event. It also spawns one coin at each child of the level's CoinSpawns transform.
 * Damage takes a coin and a point from the receiver and drops that coin as a physics coin. Cleanup
 * clears the counts and unsubscribes.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Overrule.GameTypes
{
    [Serializable]
    public class SmashAndGrab : BaseGameType
    {
        public static string GameTypeName = "Smash 'n' Grab";
        public static string GameTypeHandle = "SmashAndGrab";

        public override string Name
        {
            get { return GameTypeName; }
        }

        public override string Handle
        {
            get { return GameTypeHandle; }
        }

        /// <summary>
        /// Coins held per character; only characters present at Setup have entries.
        /// </summary>
        public Dictionary<PlayerCharacter, int> coins = new Dictionary<PlayerCharacter, int>();

        public SmashAndGrab()
        {
            PointsValue = 5;
        }

        public override void Setup(Level level)
        {
            base.Setup(level);

            foreach (PlayerCharacter playerCharacter in ManualSingleton<GameplayManager>.Instance.PlayerCharacters)
            {
                // Dictionary.Add throws on a duplicate key, so Setup relies on Cleanup having
                // cleared coins before it runs again.
                coins.Add(playerCharacter, 0);
                playerCharacter.OnDamage += player_OnDamage;
            }

            for (int i = 0; i < level.CoinSpawns.childCount; i++)
            {
                Vector3 position = level.CoinSpawns.GetChild(i).position;
                SpawnCoin(position);
            }
        }

        private void player_OnDamage(PlayerCharacter dmgDealer, PlayerCharacter dmgReceiver, float damageAmount, DamageTypes damageType)
        {
            // Any hit costs the receiver one coin, if they hold one.
            if (coins[dmgReceiver] > 0)
            {
                coins[dmgReceiver]--;
                DeductPlayerScore(dmgReceiver.Player);
                SpawnCoinPhysics(dmgReceiver.transform.position + new Vector3(0, 0.5f, 0), dmgReceiver);
            }

            // A hit whose amount reaches the receiver's Health drops up to two more coins. A
            // receiver holding 5 coins ends on 2, and one holding 1 coin is already at 0 after the
            // first drop.
            if(dmgReceiver.Health <= damageAmount)
            {
                //Coin dump
                if (coins[dmgReceiver] > 0)
                {
                    coins[dmgReceiver]--;
                    DeductPlayerScore(dmgReceiver.Player);
                    SpawnCoinPhysics(dmgReceiver.transform.position + new Vector3(0, 0.5f, 0), dmgReceiver);
                }

                if (coins[dmgReceiver] > 0)
                {
                    coins[dmgReceiver]--;
                    DeductPlayerScore(dmgReceiver.Player);
                    SpawnCoinPhysics(dmgReceiver.transform.position + new Vector3(0, 0.5f, 0), dmgReceiver);
                }
            }
        }

        public void SpawnCoin(Vector3 Position)
        {
            ManualSingleton<PrefabFactory>.Instance.Spawn("Coin", Position,
                (GameObject go) =>
                {
                    Coin coin = go.GetComponent<Coin>();
                    coin.OnCollected += OnCoinCollected;
                    UsedGameObjects.Add(go);
                    coin.ParentToStorage();
                }, "ParentToStorage", RPCMode.Others);
        }

        public void SpawnCoinPhysics(Vector3 Position, PlayerCharacter previousOwner)
        {
            ManualSingleton<SoundManager>.Instance.Play("CoinSmashMelee", SoundManager.Channel.FX);

            // Random sideways push between -5 and 5 with a fixed upward 5, computed once so the
            // spawn callback uses the same value.
            Vector3 pushForce = new Vector3(UnityEngine.Random.Range(-5f, 5f), 5, 0);

            ManualSingleton<PrefabFactory>.Instance.Spawn("DamagedCoin", Position,
                (GameObject go) =>
                {
                    Coin coin = go.GetComponent<Coin>();
                    coin.OnCollected += OnCoinCollected;
                    UsedGameObjects.Add(go);
                    // The former owner is handed to the coin along with the push.
                    coin.ParentToStoragePhysics(pushForce, previousOwner);

                }, "ParentToStorage", RPCMode.Others);
        }

        void OnCoinCollected(PlayerCharacter playerCharacter)
        {
            // Characters not registered at Setup only log a warning and score nothing.
            if (coins.ContainsKey(playerCharacter))
            {
                coins[playerCharacter]++;
                AwardPlayerScore(playerCharacter.Player);
            }
            else
                Debug.LogWarning("Player does not exist in the dictionary");
        }

        public override void Cleanup()
        {
            base.Cleanup();
            coins.Clear();

            // Matches the subscriptions made in Setup, so a later Setup does not add a second
            // handler.
            foreach (PlayerCharacter playerCharacter in ManualSingleton<GameplayManager>.Instance.PlayerCharacters)
            {
                playerCharacter.OnDamage -= player_OnDamage;
            }
        }
    }
}
