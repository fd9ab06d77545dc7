/*
 * Runs a single-player challenge with one human character and one AI enemy per EnemySpawn in the
 * level. InitialiseManager sets up timers from the challenge time, fills the rule-change pool,
 * creates characters, sets the input icons and starts the item spawners. StartMatch then starts
 * the timers and characters. Events from the human character feed ChallengeManager statistics:
 * cards played, damage dealt and taken, kills, deaths and points per game type. Enemies are never
 * respawned here.
 */
using UnityEngine;
using System;
using System.Collections;
using Overrule.GameTypes;
using Ralritor;

public class SinglePlayerGameplayManager : GameplayManager {
    private PlayerCharacter _playerCharacter;

    public SinglePlayerGameplayManager() : base() { }

    /// <summary>
    /// This updates the value and the GUI display together so they stay in step.
    /// </summary>
    public void SetStartingPointValue(int value) {
        PointValue = value;
        _gui.pointValueChanged(PointValue);
    }



    public override void StartMatch() {
        Level.Initialise();
        Level.enableCamera();
        _hasGameStarted = true;
        _gui.SetGameStarted(true);
        _matchTimer.Begin();
        _gameTypeTimer.Begin();
        foreach (PlayerCharacter pc in PlayerCharacters) {
            pc.StartMatch();
        }
    }

    
    /// <summary>
    /// Both timers use ChallengeTime, so when StartMatch begins them together the game-type period
    /// lasts as long as the match.
    /// </summary>
    protected override void SetupTimers() {
        // Setup match time
        _matchTimer = CountdownTimer.AddTo(this.gameObject, ManualSingleton<ChallengeManager>.Instance.ChallengeTime, OnMatchFinished);
        
        // Setup game type time
        _gameTypeTimer = CountdownTimer.AddTo(this.gameObject, ManualSingleton<ChallengeManager>.Instance.ChallengeTime, OnGameTypeFinished);
    }

    protected override void BackToMainMenu() {
        if (ManualSingleton<ChallengeManager>.Exists()) {
            GameObject.Destroy(ManualSingleton<ChallengeManager>.Instance.gameObject);
        }
        base.BackToMainMenu();
    }

    public override Transform GetRandomPlayerSpawn() {
        // The integer Random.Range excludes its maximum. An empty spawn list makes index 0 throw.
        return _availablePlayerSpawns[UnityEngine.Random.Range(0, _availablePlayerSpawns.Count)];
    }

    public override bool ApplyRuleChange(PlayerCharacter playerCharacter, BaseRuleChange ruleChange) {
        bool success = base.ApplyRuleChange(playerCharacter, ruleChange);
        // Only successful plays by the human character count toward the cards-played statistic.
        if (success && playerCharacter == _playerCharacter) {
            ManualSingleton<ChallengeManager>.Instance.AddOrIncrementStat(MatchStatistic.stat_cards_played, 1);
        }

        return success;
    }

    public override void CreateCharacters() {
        int playerCount = ManualSingleton<PlayerManager>.Instance.Players.Length;
        // Only Players[0] becomes a human character, so one spawn point is enough.
        Transform[] availableSpawnPoints = Level.GetUniquePlayerSpawns(1); // MUST BE ONE IN SINGLE PLAYER
        Player p = ManualSingleton<PlayerManager>.Instance.Players[0];

        ManualSingleton<PrefabFactory>.Instance.Spawn("PlayerCharacter", availableSpawnPoints[0].position, delegate(GameObject go) {
            _playerCharacter = go.GetComponent<PlayerCharacter>();
            _playerCharacter.Player = p;

            // The avatar prefab name is the character definition handle plus "Avatar": a handle of
            // X loads "XAvatar".
            ManualSingleton<PrefabFactory>.Instance.Spawn(string.Format("{0}Avatar", _playerCharacter.Player.CharacterDefinition.Handle), _playerCharacter.transform.position, delegate(GameObject avatar) {
                avatar.transform.parent = _playerCharacter.transform;
                _playerCharacter.Avatar = avatar.GetComponent<CharacterAvatar>();
            });

            AddPlayerCharacter(_playerCharacter);
            _playerCharacter.OnAwardedPoints += OnPlayerAwardedPoints;
            _playerCharacter.OnDamage += PlayerDamaged;
            _gui.SetupPlayerUI(_playerCharacter);
        });
        var spawners = GameObject.FindObjectsOfType<EnemySpawn>();
        for (var i = 0; i < spawners.Length; i++) {
            Debug.Log(String.Format("Spawning enemy in singleplayer under player slot {0}", (i+2)));
            // Enemy numbering starts at 2, after the human: the first spawner gives 2 and the
            // second gives 3.
            var playerNumber =  i + 2;
			var enemy =spawners[i].SpawnEnemy(playerNumber );
			_gui.SetupPlayerUI(enemy);
            enemy.OnDamage += PlayerDamaged; 
        }

        _gui.InitialiseGameplayUI();
    }

    /// <summary>
    /// Only the human's hits are recorded, and enemy-on-enemy damage is ignored. A kill or death
    /// counts when the receiver's health before the hit is at most the damage: Health 20 hit for 25
    /// counts, hit for 15 does not.
    /// </summary>
    private void PlayerDamaged(PlayerCharacter dmgDealer, PlayerCharacter dmgReceiver, float damageAmount, DamageTypes damageType) {
        if (dmgDealer == _playerCharacter && dmgReceiver.HasHealth) {
            if (dmgReceiver.Health <= damageAmount) {
                ManualSingleton<ChallengeManager>.Instance.AddOrIncrementStat(MatchStatistic.stat_kill_count, 1);
            }
            ManualSingleton<ChallengeManager>.Instance.AddOrIncrementStat(MatchStatistic.stat_total_damage_dealt, damageAmount);
        } else if (dmgReceiver == _playerCharacter && dmgReceiver.HasHealth) {
            if (dmgReceiver.Health <= damageAmount) {
                ManualSingleton<ChallengeManager>.Instance.AddOrIncrementStat(MatchStatistic.stat_death_count, 1);
            }
            ManualSingleton<ChallengeManager>.Instance.AddOrIncrementStat(MatchStatistic.stat_total_damage_taken, damageAmount);
        }
    }


    private void OnPlayerAwardedPoints(PlayerCharacter playerCharacter, int valueAwarded, int postAwardTotalScore) {
        if (playerCharacter == _playerCharacter) {
            // The enum name is built from the current handle, so a handle of X parses
            // "stat_X_points" case-insensitively. Enum.Parse throws if MatchStatistic has no such
            // member.
            var matchStat = (MatchStatistic) Enum.Parse(typeof(MatchStatistic), String.Format("stat_{0}_points", _currentGameTypeHandle), true);
            ManualSingleton<ChallengeManager>.Instance.AddOrIncrementStat(matchStat, valueAwarded);

        }
    }

    protected override void assessRespawn() {
        foreach (PlayerCharacter playerCharacter in this.PlayerCharacters) {
            if (playerCharacter.InRespawn) {
                playerCharacter.TimeInRespawn += Time.deltaTime;

                // Enemies still accumulate TimeInRespawn but are never respawned here. The human
                // respawns at a random spawn point.
                if (!(playerCharacter is EnemyCharacter) && playerCharacter.TimeInRespawn >= RespawnTime) {
                    playerCharacter.TimeInRespawn = 0f;
                    Vector3 randomSpawn = ManualSingleton<GameplayManager>.Instance.GetRandomPlayerSpawn().position;
                    spawnPlayerAt(playerCharacter, randomSpawn);
                }
            }
        }
    }

    public override void AddPlayerCharacter(PlayerCharacter playerCharacter) {
        _playerCharacters.Add(playerCharacter);

        // Enemies are recognised by their EnemyCharacter component and get the "AIIndicator"
        // prefab with no player-number text.
        if (!playerCharacter.gameObject.GetComponent<EnemyCharacter>()) {
            ManualSingleton<PrefabFactory>.Instance.SpawnLocal("Indicator", playerCharacter.transform.position, Quaternion.identity, delegate(GameObject go) {
                PlayerIndicator piScript = go.GetComponent<PlayerIndicator>();
                piScript.SetColour(playerCharacter.Player.CharacterDefinition.Colour);
                piScript.SetText("P" + playerCharacter.Player.Number);
                piScript.transform.parent = playerCharacter.transform;
            });
        } else {
            ManualSingleton<PrefabFactory>.Instance.SpawnLocal("AIIndicator", playerCharacter.transform.position, Quaternion.identity, delegate(GameObject go) {
                PlayerIndicator piScript = go.GetComponent<PlayerIndicator>();
                piScript.SetColour(playerCharacter.Player.CharacterDefinition.Colour);
                piScript.transform.parent = playerCharacter.transform;
            });
        }
    }

    public override IEnumerator InitialiseManager(Level level) {
        Level = level;

        // Order matters: the timers exist before anything else, and the spawn list must be filled
        // before characters can respawn.
        SetupTimers();
        yield return null;

        // This first read builds the RuleChangeDeck cache from Settings.
        _ruleChangePool.AddRange(Settings.RuleChangeDeck);
        // Asking for as many unique spawns as PlayerSpawns has children requests every spawn
        // point.
        _availablePlayerSpawns = new System.Collections.Generic.List<Transform>(Level.GetUniquePlayerSpawns(Level.PlayerSpawns.childCount));

        SetupDisableTimers();

        CreateCharacters();

        var inputIcons = GameObject.FindObjectsOfType<InputIcon>();
        foreach (var icon in inputIcons) {
            icon.StopAnimation();
            // If any player uses a keyboard, every icon shows keyboard prompts; otherwise all
            // icons show controller prompts.
            icon.GetComponent<InputIcon>().InputType = (ManualSingleton<PlayerManager>.Instance.AnyPlayersUsingInputType(InputType.Keyboard)) ? InputType.Keyboard : InputType.Controller;
        }

        var itemSpawners = GameObject.FindObjectsOfType<ItemSpawner>();
        foreach (var spawner in itemSpawners) {
            spawner.Begin();
        }

        initTeamArrays();

        _loaded = true;
        UnityEngine.Debug.Log("Singleplayer gameplay manager loaded");
    }

    public override void SetStartingGameType() {
        _currentGameTypeHandle = ManualSingleton<ChallengeManager>.Instance.StartingGametype;
        // ChallengeManager sets up the game type here instead of CurrentGameType.Setup being
        // called directly.
        ManualSingleton<ChallengeManager>.Instance.SetupGameType(CurrentGameType, Level);
        SetGameTypeUI(CurrentGameType, false);

        _gui.GameTypeRuleIconStartingTween();
    }
}
