/*
 * Edits four fixed match settings, each a tile assigned in the inspector: match time, card spawn
 * time, player health and round time. Start subscribes to NewMatchSettings, loads the current
 * values into the tiles, wires each tile's change event to write its value back and mark the
 * settings custom, and highlights the match-time tile. Update moves the highlight along the tiles'
 * neighbour links and sends OK/Cancel to the highlighted tile, with a 0.2 s input lock after each
 * action.
 */
using System.Collections;
using UnityEngine;


public class GeneralTab : UIBasicTab {
        bool InputCooldown = false;

        [SerializeField] MatchSettingSelection _matchSettingSelection;
        [SerializeField] MatchSettingTile _gameTime;
        [SerializeField] MatchSettingTile _cardSpawnTime;
        [SerializeField] MatchSettingTile _playerHealth;
        [SerializeField] MatchSettingTile _roundTime;
        /// <summary>
        /// Highlighted tile; its Left/Right/Up/Down links decide where the Move methods can go.
        /// </summary>
        [SerializeField] UITile _selectedTile;

        bool HasInputFocus {
                get {
                        return !ManualSingleton<DialogManager>.Instance.PauseWhileActiveDialog && !ManualSingleton<Ralritor.InputManager>.Instance.BlockInput;
                }

        }

        void Start() {
                _matchSettingSelection.NewMatchSettings += RefreshFromSettings;
                // Runs before the handlers are attached, and the Value setter raises no change
                // event anyway, so loading never writes back.
                RefreshFromSettings(_matchSettingSelection.SelectedSettings);

                _gameTime.OnSettingChanged += tile => {
                        // The tile shows minutes while MatchTime stores seconds: a value of 5
                        // becomes 300.
                        _matchSettingSelection.SelectedSettings.MatchTime = tile.Value * 60;
                        _matchSettingSelection.SetAsCustom();
                };
                _cardSpawnTime.OnSettingChanged += tile => {
                        _matchSettingSelection.SelectedSettings.ItemSpawnTime = tile.Value;
                        _matchSettingSelection.SetAsCustom();
                };
                _playerHealth.OnSettingChanged += tile => {
                        _matchSettingSelection.SelectedSettings.MaxPlayerHealth = tile.Value;
                        _matchSettingSelection.SetAsCustom();
                };
                _roundTime.OnSettingChanged += tile => {
                        _matchSettingSelection.SelectedSettings.GameTypeRotationTime = tile.Value;
                        _matchSettingSelection.SetAsCustom();
                };

                setHighlighted(_gameTime);
        }
        
        void RefreshFromSettings(MatchSettings settings) {
                // Converts seconds back to whole minutes, truncating: 300 gives 5, 90 gives 1.
                _gameTime.Value = (int)(settings.MatchTime / 60f);
                _cardSpawnTime.Value = settings.ItemSpawnTime;
                _playerHealth.Value = settings.MaxPlayerHealth;
                // Truncated to int because tile values are integers; a value not among the tile's
                // possible values leaves the tile as it was.
                _roundTime.Value = (int)settings.GameTypeRotationTime;
        }

        public void OnDisable() {
                InputCooldown = false;
        }

        public void Update() {
                // Input is skipped while a dialog or input block is active or the cooldown runs;
                // horizontal is checked before vertical and only one move happens per frame.
                if (HasInputFocus && !InputCooldown) {
                        //Movement
                        float horizInput = ManualSingleton<Ralritor.InputManager>.Instance.GetAxis("Horizontal");
                        if (horizInput < -0.5f && MoveLeft())
                                return;
                        else if (horizInput > 0.5f && MoveRight())
                                return;

                        float vertInput = ManualSingleton<Ralritor.InputManager>.Instance.GetAxis("Vertical");
                        if (vertInput < -0.5f && MoveDown())
                                return;
                        else if (vertInput > 0.5f && MoveUp())
                                return;

                        //Handling Actions
                        if (_matchSettingSelection.CanEditSettings) {
                                // OK steps the tile's value forward and Cancel back; the change
                                // handler wired in Start then stores it in the settings.
                                if (ManualSingleton<Ralritor.InputManager>.Instance.GetButtonDown("OK")) {
                                        (_selectedTile as MatchSettingTile).Select();
                                        StartCoroutine(MenuCooldown());
                                } else if (ManualSingleton<Ralritor.InputManager>.Instance.GetButtonDown("Cancel")) {
                                        (_selectedTile as MatchSettingTile).Deselect();
                                        StartCoroutine(MenuCooldown());
                                }
                        }
                }
        }

        bool MoveLeft() {
                if (_selectedTile.Left != null) {
                        setHighlighted(_selectedTile.Left);
                        StartCoroutine(MenuCooldown());
                        return true;
                }
                return false;
        }

        bool MoveRight() {
                if (_selectedTile.Right != null) {
                        setHighlighted(_selectedTile.Right);
                        StartCoroutine(MenuCooldown());
                        return true;
                }
                return false;
        }
        bool MoveUp() {
                if (_selectedTile.Up != null) {
                        setHighlighted(_selectedTile.Up);
                        StartCoroutine(MenuCooldown());
                        return true;
                }
                return false;
        }

        bool MoveDown() {
                if (_selectedTile.Down != null) {
                        setHighlighted(_selectedTile.Down);
                        StartCoroutine(MenuCooldown());
                        return true;
                }
                return false;
        }

        void setHighlighted(UITile highlighted) {
                // Skipped on the first call from Start when no tile was assigned in the inspector.
                if (_selectedTile) {
                        _selectedTile.Unhighlight();
                }
                _selectedTile = highlighted;
                _selectedTile.Highlight();
        }

        IEnumerator MenuCooldown() {
                InputCooldown = true;
                yield return new WaitForSeconds(0.2f);   // Cooldown in secs
                InputCooldown = false;
        }
}
