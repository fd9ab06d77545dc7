/*
 * Holds the settings for one match and turns their string handles into the game-type and
 * rule-change objects a match uses. The constructor gives every field a default, including five
 * game-type handles and a 42-entry rule-change deck in which repeated handles become separate
 * cards. RuleChangeDeck and GameTypes build their arrays from the handle lists on first read and
 * then return the same cached array. SetRuleChangeDeckHandles drops the cached deck so the next
 * read rebuilds it, but nothing here clears the game-type cache. Copy duplicates values and handle
 * lists, not the cached arrays.
 */
using System;
using System.Collections.Generic;
using Overrule.GameTypes;


[Serializable]
public class MatchSettings
{
    public string Name;
    public int MaxPlayerHealth; // 100

    public int MaxRuleChangeSlots;
    public int MaxPlayers; // 4

    public int RespawnTime;
    public int RangedCooldown;
    public float ItemCooldownTime;
    public float MatchTime;
    public float GameTypeRotationTime;
    public int ItemSpawnTime; // 10

    public bool ShowRuleItemContents;

    /// <summary>
    /// The constructor does not set this, so this initializer supplies the default and Copy carries
    /// it across.
    /// </summary>
    public Race.Track RaceTrackType = Race.Track.Forward;


    /// <summary>
    /// Each entry is matched against the GameTypeHandle constants. An entry that matches none
    /// leaves a null slot in GameTypes.
    /// </summary>
    public List<string> GameTypeHandles;
    /// <summary>
    /// Order and duplicates are kept one-to-one in RuleChangeDeck, so three equal handles give
    /// three separate cards.
    /// </summary>
    public List<string> RuleChangeHandles;

    /// <summary>
    /// Null means the deck must be rebuilt from RuleChangeHandles on the next read of
    /// RuleChangeDeck.
    /// </summary>
    private BaseRuleChange[] _ruleChangeDeck;
    /// <summary>
    /// Filled once by GameTypes and never reset here, so later edits to GameTypeHandles are not
    /// picked up.
    /// </summary>
    private BaseGameType[] _gameTypes;


    /// <summary>
    /// Copy also runs this constructor first and then overwrites every public value through its
    /// object initializer.
    /// </summary>
    public MatchSettings() {
        MaxPlayerHealth = 100;
        MaxRuleChangeSlots = 4;

        MaxPlayers = 4;

        Name = "Default";

        RespawnTime = 3;
        RangedCooldown = 5;
        ItemCooldownTime = 3f;
        MatchTime = 300f;
        GameTypeRotationTime = 30f;
        ItemSpawnTime = 10;

        // Only five of the nine game types that GameTypes and GameTypeFromHandle recognise are in
        // the default rotation.
        GameTypeHandles = new List<string>() {
            KingOfTheHill.GameTypeHandle,
            OddballCapture.GameTypeHandle,
            SmashAndGrab.GameTypeHandle,
            HotPotato.GameTypeHandle,
            Hoops.GameTypeHandle
        };

        // These are literal strings for RuleChangeFactory. Unlike the game types, they do not use
        // handle constants.
        RuleChangeHandles = new List<string>() {
            "KingOfTheHill",
			"KingOfTheHill",
			"SmashAndGrab",
			"SmashAndGrab",
			"FireTag",
			"FireTag",
			"SwagBag",
			"SwagBag",
			"DoublePointValue",
			"DoublePointValue",
			"DoublePointValue",
			"HalfPointValue",
			"HalfPointValue",
			"HalfPointValue",
			"SetPointValue1",
			"SetPointValue1",
			"SetPointValue5",
			"SetPointValue5",
			"SetPointValue10",
			"SetPointValue10",
			"SetPointValue10",
			"DisableDoubleJump", 
			"DisableMelee",
			"DisableRanged",
			"TeamsOn","TeamsOff",
            "Reset", "Reset", "Reset", "Overruled", "Overruled", "Overruled", "Overruled",
            "RangedCooldown1", "RangedCooldown1", "RangedCooldown2", "RangedCooldown5", "RangedCooldown5", "RangedCooldown10",
            "Respawn1", "Respawn5", "Respawn10"
        };
    }
    
    /// <summary>
    /// The input is copied before Clear because the caller may pass RuleChangeHandles itself, and
    /// clearing it first would leave nothing to add back. The existing list object is refilled
    /// rather than replaced. A null argument throws from the List copy constructor.
    /// </summary>
    public void SetRuleChangeDeckHandles(List<string> newDeckHandles) {
        _ruleChangeDeck = null;
        newDeckHandles = new List<string>(newDeckHandles);
        RuleChangeHandles.Clear();
        RuleChangeHandles.AddRange(newDeckHandles);
    }

    /// <summary>
    /// On the first read this calls RuleChangeFactory once per handle. Every later read returns the
    /// same array, so callers share these card instances.
    /// </summary>
    public BaseRuleChange[] RuleChangeDeck {
        get {
            if (_ruleChangeDeck == null) {
                _ruleChangeDeck = new BaseRuleChange[RuleChangeHandles.Count];

                for (int i = 0; i < RuleChangeHandles.Count; i++) {
                    _ruleChangeDeck[i] = RuleChangeFactory.CreateRuleChange(RuleChangeHandles[i]);
                }
            }

            return _ruleChangeDeck;
        }
    }

    /// <summary>
    /// The array length always equals GameTypeHandles.Count. An unrecognised handle leaves its slot
    /// null.
    /// </summary>
    public BaseGameType[] GameTypes {
        get {
            if (_gameTypes == null) {
                _gameTypes = new BaseGameType[GameTypeHandles.Count];

                for (int i = 0; i < GameTypeHandles.Count; i++) {
                    // The string == operator compares contents, so a handle read back from
                    // serialized data still matches the constant.
                    if (GameTypeHandles[i] == KingOfTheHill.GameTypeHandle) {
                        _gameTypes[i] = new KingOfTheHill();
                    }
                    else if (GameTypeHandles[i] == HotPotato.GameTypeHandle) {
                        _gameTypes[i] = new HotPotato();
                    }
                    else if (GameTypeHandles[i] == SmashAndGrab.GameTypeHandle) {
                        _gameTypes[i] = new SmashAndGrab();
                    }
                    else if (GameTypeHandles[i] == OddballCapture.GameTypeHandle) {
                        _gameTypes[i] = new OddballCapture();
                    }
                    else if (GameTypeHandles[i] == HeadHunter.GameTypeHandle) {
                        _gameTypes[i] = new HeadHunter();
                    }
                    else if (GameTypeHandles[i] == Hoops.GameTypeHandle) {
                        _gameTypes[i] = new Hoops();
                    }
                    else if (GameTypeHandles[i] == Race.GameTypeHandle) {
                        _gameTypes[i] = new Race();
                    }
                    else if (GameTypeHandles[i] == Domination.GameTypeHandle) {
                        _gameTypes[i] = new Domination();
                    }
                    else if (GameTypeHandles[i] == Deathmatch.GameTypeHandle) {
                        _gameTypes[i] = new Deathmatch();
                    }
                }
            }

            return _gameTypes;
        }
    }

    /// <summary>
    /// The handle lists are new copies, so editing the copy's lists leaves this object untouched.
    /// The copy builds its own decks on first read.
    /// </summary>
    public MatchSettings Copy() {
        return new MatchSettings() {
            Name = this.Name,
            MaxPlayerHealth = this.MaxPlayerHealth,
            MaxRuleChangeSlots = this.MaxRuleChangeSlots,
            MaxPlayers = this.MaxPlayers,
            RespawnTime = this.RespawnTime,
            RangedCooldown = this.RangedCooldown,
            ItemCooldownTime = this.ItemCooldownTime,
            MatchTime = this.MatchTime,
            GameTypeRotationTime = this.GameTypeRotationTime,
            ItemSpawnTime = this.ItemSpawnTime,
            ShowRuleItemContents = this.ShowRuleItemContents,
            RaceTrackType = this.RaceTrackType,
            GameTypeHandles = new List<string>(this.GameTypeHandles),
            RuleChangeHandles = new List<string>(this.RuleChangeHandles)
        };
    }
    
    /// <summary>
    /// This uses the same matching as GameTypes, but it returns a new instance on every call, with
    /// no caching, and null when no handle matches.
    /// </summary>
    public static BaseGameType GameTypeFromHandle(string handle) {
        if ( handle == KingOfTheHill.GameTypeHandle)
        {
            return new KingOfTheHill();
        }
        else if (handle == HotPotato.GameTypeHandle)
        {
            return new HotPotato();
        }
        else if (handle == SmashAndGrab.GameTypeHandle)
        {
            return new SmashAndGrab();
        }
        else if (handle == OddballCapture.GameTypeHandle)
        {
            return new OddballCapture();
        }
        else if (handle == HeadHunter.GameTypeHandle)
        {
            return new HeadHunter();
        }
        else if (handle == Hoops.GameTypeHandle)
        {
            return new Hoops();
        }
        else if (handle == Race.GameTypeHandle)
        {
            return new Race();
        }
        else if (handle == Domination.GameTypeHandle)
        {
            return new Domination();
        }
        else if (handle == Deathmatch.GameTypeHandle)
        {
            return new Deathmatch();
        }
        else return null;
    }
}
