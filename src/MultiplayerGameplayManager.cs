/*
 * Runs local multiplayer. It creates the match and game-type countdown timers from Settings, and
 * for each added character it attaches a coloured "P<number>" indicator and that player's UI. It
 * initialises the gameplay UI once every registered player has a character.
 */
using Overrule.GameTypes;
using UnityEngine;

public class MultiplayerGameplayManager : GameplayManager {
    public MultiplayerGameplayManager() : base() { }
    
    protected override void SetupTimers() {
        // Setup match time
        _matchTimer = CountdownTimer.AddTo(this.gameObject, Settings.MatchTime, OnMatchFinished);

        // Setup game type time
        _gameTypeTimer = CountdownTimer.AddTo(this.gameObject, Settings.GameTypeRotationTime, OnGameTypeFinished);
    }
    
    public override void AddPlayerCharacter(PlayerCharacter playerCharacter) {
        _playerCharacters.Add(playerCharacter);
        
        ManualSingleton<PrefabFactory>.Instance.SpawnLocal("Indicator", playerCharacter.transform.position, Quaternion.identity, delegate(GameObject go) {
            PlayerIndicator piScript = go.GetComponent<PlayerIndicator>();
            piScript.SetColour(playerCharacter.Player.CharacterDefinition.Colour);
            piScript.SetText("P" + playerCharacter.Player.Number);
            piScript.transform.parent = playerCharacter.transform;
        });
        

        _gui.SetupPlayerUI(playerCharacter);
        
        // This fires only when the counts match exactly. For example, with three players the third
        // AddPlayerCharacter call triggers it.
        if (this.PlayerCharacters.Length == ManualSingleton<PlayerManager>.Instance.Players.Length) {
            _gui.InitialiseGameplayUI();
        }
    }
}
