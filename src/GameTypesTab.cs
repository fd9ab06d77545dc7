/*
 * Builds a fixed grid of game-type toggle tiles from Config's available game types and keeps their
 * on/off state matching the game types in the selected match settings. Init clones the tiles under
 * this object, links their neighbours and highlights the first one. Update moves the highlight
 * along those links and sends OK/Cancel to the highlighted tile. A tile change adds or removes its
 * game-type handle, stored in MetaData, and marks the settings custom; unlike the card grid, every
 * row stays active and nothing scrolls.
 */
using System.Collections;
using UnityEngine;


public class GameTypesTab : UIBasicTab {
        bool InputCooldown = false;

        [SerializeField] MatchSettingSelection _matchSettingSelection;
        [SerializeField] MatchSettingTile _gameTypeTogglePrefab;
        MatchSettingTile[][] tiles;
        /// <summary>
        /// Tracks the highlighted tile by reference rather than by grid indices; being serialized,
        /// a tile set in the inspector is unhighlighted by the first setHighlighted call.
        /// </summary>
        [SerializeField] UITile _selectedTile;
        int selectedCollumn;
        int selectedRow;
        int maxTilesInRow = 3;
        float xStart = -8.3f;
        float xOffset = 8.3f;
        float yStart = 3.8f;
        /// <summary>
        /// Grid spacing: row 1, column 2 lands at (-8.3 + 2*8.3, 3.8 - 5.6) = (8.3, -1.8).
        /// </summary>
        float yOffset = -5.6f;

        bool HasInputFocus {
                get {
                        return !ManualSingleton<DialogManager>.Instance.PauseWhileActiveDialog && !ManualSingleton<Ralritor.InputManager>.Instance.BlockInput;
                }

        }

        void Start() {
                Init();
        }

        public void Init() {
                string[] gameTypeHandles = ManualSingleton<Config>.Instance.AvailableGameTypes;
                // Rounds up so a partial last row still gets a row: 5 game types at 3 per row
                // gives 2 rows, the second holding 2 tiles.
                int rows = Mathf.CeilToInt((float)gameTypeHandles.Length / (float)maxTilesInRow);
                Debug.Log(string.Format("Game type count {0}, Calculated Row Count: {1}", gameTypeHandles.Length, rows));
                tiles = new MatchSettingTile[rows][];
                for (int i = 0; i < tiles.Length; i++) {
                        int tilesInRow = maxTilesInRow;
                        if (i == tiles.Length - 1) {
                                int remainder = gameTypeHandles.Length % maxTilesInRow;
                                tilesInRow = (remainder == 0) ? maxTilesInRow : remainder;
                        }
                        tiles[i] = new MatchSettingTile[tilesInRow];
                        for (int j = 0; j < tiles[i].Length; j++) {
                                MatchSettingTile tile = _gameTypeTogglePrefab.gameObject.Clone(transform).GetComponent<MatchSettingTile>();
                                // Row-major handle index; Name and GameTypeHandle are read from
                                // the cast result, so each handle here is expected to produce a
                                // SetGameType.
                                SetGameType ruleChange = RuleChangeFactory.CreateRuleChange(gameTypeHandles[(i * maxTilesInRow) + j]) as SetGameType;
                                //Create tile
                                tile.transform.localPosition = new Vector3(xStart + (j * xOffset), yStart + (i * yOffset));
                                tile.LabelText = ruleChange.Name.ToUpper();
                                // The tile carries the game-type handle so ToggleGameType and
                                // RefreshFromSettings can match it against GameTypeHandles.
                                tile.MetaData = ruleChange.GameTypeHandle;
                                tile.OnSettingChanged += ToggleGameType;

                                tiles[i][j] = tile;
                        }
                }

                //Set his siblings
                for (int i = 0; i < tiles.Length; i++) {
                        for (int j = 0; j < tiles[i].Length; j++) {
                                if (j > 0)
                                        tiles[i][j].Left = tiles[i][j - 1];
                                if (j < tiles[i].Length - 1)
                                        tiles[i][j].Right = tiles[i][j + 1];
                                if (i > 0)
                                        tiles[i][j].Up = tiles[i - 1][j];
                                // Down stays null under columns that the shorter last row lacks.
                                if (i + 1 < tiles.Length)
                                        tiles[i][j].Down = tiles[i + 1].Length > j ? tiles[i + 1][j] : null;
                        }

                }

                //Listeners
                _matchSettingSelection.NewMatchSettings += RefreshFromSettings;
                // Subscribed first so later setting swaps refresh the toggles; this call loads the
                // current state.
                RefreshFromSettings(_matchSettingSelection.SelectedSettings);

                // Requires at least one game type, since tiles[0][0] must exist.
                setHighlighted(tiles[0][0]);
        }

        void ToggleGameType(MatchSettingTile tile) {
                // Runs after the tile changed its value: a tile now at 0 removes every copy of its
                // handle, any other value appends one copy.
                if (tile.Disabled)
                        _matchSettingSelection.SelectedSettings.GameTypeHandles.RemoveAll(s => s == tile.MetaData);
                else
                        _matchSettingSelection.SelectedSettings.GameTypeHandles.Add(tile.MetaData);

                _matchSettingSelection.SetAsCustom();
        }

        void RefreshFromSettings(MatchSettings settings) {
                for (int i = 0; i < tiles.Length; i++) {
                        for (int j = 0; j < tiles[i].Length; j++) {
                                // A handle found in the list shows the tile as on (1), otherwise
                                // off (0); the Value setter raises no OnSettingChanged, so
                                // refreshing never writes back.
                                tiles[i][j].Value = settings.GameTypeHandles.Contains(tiles[i][j].MetaData) ? 1 : 0;
                        }
                }
        }

        public void OnDisable() {
                // Clears the lock in case a cooldown coroutine stopped mid-wait while the tab was
                // off.
                InputCooldown = false;
        }

        public void Update() {
                // Axis values beyond ±0.5 count as a press; horizontal is checked before vertical,
                // and only one successful move happens per frame.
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
                                // OK and Cancel step the highlighted tile's value forward or back;
                                // with the default values {0, 1} both simply flip it.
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
                // Moves follow the neighbour links set in Init, so no row or column bookkeeping is
                // needed.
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
                // Unity object test; skips unhighlighting when nothing is selected yet.
                if (_selectedTile) {
                        _selectedTile.Unhighlight();
                }
                _selectedTile = highlighted;
                _selectedTile.Highlight();
        }

        IEnumerator MenuCooldown() {
                // Locks input for 0.2 s after each move or action.
                InputCooldown = true;
                yield return new WaitForSeconds(0.2f);   // Cooldown in secs
                InputCooldown = false;
        }
}
