/*
 * Builds a scrollable grid of rule-change card tiles, one per handle from Config, and keeps each
 * tile's count in step with the deck in the selected match settings. Init clones and lays out the
 * tiles, links each tile to its grid neighbours and hides rows outside the visible window. It then
 * subscribes to NewMatchSettings and loads the current counts. Update polls the axes and the
 * OK/Cancel buttons; a move changes the selected row or column and, past the window edge, tweens
 * the container and swaps which rows are active. Changing a tile rewrites that card's entries in
 * the deck and marks the settings custom, while InputCooldown, set by the coroutines, blocks input
 * between actions.
 */
using System.Collections;
using UnityEngine;


public class CardsTab : UIBasicTab {
        /// <summary>
        /// True while a cooldown or scroll coroutine runs; Update ignores all input until it
        /// clears.
        /// </summary>
        bool InputCooldown = false;

        [SerializeField] MatchSettingSelection _matchSettingSelection;
        [SerializeField] CardTile _cardTilePrefab;
        [SerializeField] Transform _cardTileContainer;
        /// <summary>
        /// Jagged grid indexed [row][column]; every row holds maxTilesInRow tiles except possibly
        /// the last.
        /// </summary>
        CardTile[][] tiles;
        [SerializeField] int selectedCollumn;
        [SerializeField] int selectedRow;
        [SerializeField] int maxRowCount = 4;
        /// <summary>
        /// Rows with index in [rowLowerBound, rowUpperBound) form the visible window; the scroll
        /// coroutines always shift both bounds together by one.
        /// </summary>
        [SerializeField] int rowUpperBound = 4;
        [SerializeField] int rowLowerBound;
        [SerializeField] int maxTilesInRow = 3;
        [SerializeField] float xStart = -8.3f; // Magic numbers to Layout the menu
        [SerializeField] float xOffset = 5.3f;
        [SerializeField] float yStart = 5.6f;
        /// <summary>
        /// Negative so later rows sit lower; its negation is also how far the container moves per
        /// scrolled row.
        /// </summary>
        [SerializeField] float yOffset = -2.6f;

        /// <summary>
        /// Reads row first, so selectedRow and selectedCollumn must stay inside tiles; the Move
        /// methods only step where a neighbour link exists.
        /// </summary>
        UITile SelectedTile { get { return tiles[selectedRow][selectedCollumn]; } }
        /// <summary>
        /// False while a dialog pauses the menu or the input manager blocks input.
        /// </summary>
        bool HasInputFocus {
                get {
                        return !ManualSingleton<DialogManager>.Instance.PauseWhileActiveDialog && !ManualSingleton<Ralritor.InputManager>.Instance.BlockInput;
                }

        }

        void Start() {
                Init();
        }

        public void Init() {
                string[] ruleChangeHandles = ManualSingleton<Config>.Instance.GetRuleChangeHandles();
                // Rounds up so a partial last row still gets a row: 10 handles at 3 per row gives
                // 4 rows.
                int rows = Mathf.CeilToInt((float)ruleChangeHandles.Length / (float)maxTilesInRow);
                Debug.Log(string.Format("Game type count {0}, Calculated Row Count: {1}", ruleChangeHandles.Length, rows));
                tiles = new CardTile[rows][];
                for (int i = 0; i < tiles.Length; i++) {
                        int tilesInRow = maxTilesInRow;
                        if (i == tiles.Length - 1) {
                                // Only the last row may be short: 10 handles leaves remainder 1,
                                // so it gets 1 tile; 9 handles leaves 0, which means the last row
                                // is full with 3.
                                int remainder = ruleChangeHandles.Length % maxTilesInRow;
                                tilesInRow = (remainder == 0) ? maxTilesInRow : remainder;
                        }
                        tiles[i] = new CardTile[tilesInRow];
                        for (int j = 0; j < tiles[i].Length; j++) {
                                CardTile tile = _cardTilePrefab.gameObject.Clone(_cardTileContainer).GetComponent<CardTile>();
                                // Tiles are filled row-major, so row 2, column 1 uses handle 2*3+1
                                // = 7 with the default 3 per row; that tile goes to (xStart +
                                // j*xOffset, yStart + i*yOffset), e.g. row 1, column 2 lands at
                                // (2.3, 3.0) with the defaults.
                                BaseRuleChange ruleChange = RuleChangeFactory.CreateRuleChange(ruleChangeHandles[(i * maxTilesInRow) + j]);
                                //Create tile
                                tile.transform.localPosition = new Vector3(xStart + (j * xOffset), yStart + (i * yOffset));
                                tile.LabelText = ruleChange.Name.ToUpper();
                                tile.RuleChange = ruleChange;
                                // Rebuilds this card's share of the deck: copies the current
                                // handle list, removes every copy of this card's handle, then
                                // appends it Value times, so a tile at 2 leaves exactly two
                                // copies; the list is written back and the settings flagged
                                // custom.
                                tile.OnSettingChanged += settingTile => {
                                        string ruleCardHandle = (settingTile as CardTile).RuleChange.Handle;
                                        var cardList = new System.Collections.Generic.List<string>(_matchSettingSelection.SelectedSettings.RuleChangeHandles);
                                        cardList.RemoveAll(cardHandle => cardHandle == ruleCardHandle);
                                        for (int k = 0; k < settingTile.Value; k++)
                                                cardList.Add(ruleCardHandle);
                                        _matchSettingSelection.SelectedSettings.SetRuleChangeDeckHandles(cardList);
                                        _matchSettingSelection.SetAsCustom();
                                };

                                tiles[i][j] = tile;
                        }
                }

                //Set his siblings
                for (int i = 0; i < tiles.Length; i++) {
                        for (int j = 0; j < tiles[i].Length; j++) {
                                // Left/Right links stay within a row; Up exists for every i > 0
                                // because every earlier row is full.
                                if (j > 0)
                                        tiles[i][j].Left = tiles[i][j - 1];
                                if (j < tiles[i].Length - 1)
                                        tiles[i][j].Right = tiles[i][j + 1];
                                if (i > 0)
                                        tiles[i][j].Up = tiles[i - 1][j];
                                // Down is null where the next row is shorter: with 7 handles the
                                // last row has 1 tile, so columns 1 and 2 of the row above get no
                                // Down link.
                                if (i + 1 < tiles.Length)
                                        tiles[i][j].Down = tiles[i + 1].Length > j ? tiles[i + 1][j] : null;
                                // Rows from rowUpperBound on start hidden; with the default 4 only
                                // rows 0 to 3 are active.
                                if (i >= rowUpperBound)
                                        tiles[i][j].gameObject.SetActive(false);
                        }
                }

                //Listeners
                _matchSettingSelection.NewMatchSettings += RefreshFromSettings;
                // Subscribed before this first refresh so later setting swaps keep the counts
                // current; this call loads the values already selected.
                RefreshFromSettings(_matchSettingSelection.SelectedSettings);

                // Needs at least one handle, since the initial selection reads
                // tiles[selectedRow][selectedCollumn].
                SelectedTile.Highlight();
        }

        void ToggleGameType(MatchSettingTile tile) {
                if (tile.Disabled)
                        _matchSettingSelection.SelectedSettings.GameTypeHandles.RemoveAll(s => s == tile.MetaData);
                else
                        _matchSettingSelection.SelectedSettings.GameTypeHandles.Add(tile.MetaData);

                _matchSettingSelection.SetAsCustom();
        }

        void RefreshFromSettings(MatchSettings settings) {
                // Counts how often each handle appears in the deck, e.g. [A, B, A] gives A=2, B=1.
                var deckDictionary = new System.Collections.Generic.Dictionary<string, int>();
                foreach (var handle in settings.RuleChangeDeck) {
                        if (deckDictionary.ContainsKey(handle.Handle))
                                deckDictionary[handle.Handle]++;
                        else
                                deckDictionary.Add(handle.Handle, 1);
                }

                for (int i = 0; i < tiles.Length; i++) {
                        for (int j = 0; j < tiles[i].Length; j++) {
                                var ruleChange = tiles[i][j].RuleChange;
                                // Cards absent from the deck, or tiles without a rule change, get
                                // 0; a count not among the tile's possible values leaves the tile
                                // unchanged, since the Value setter only accepts listed values.
                                tiles[i][j].Value = ruleChange != null && deckDictionary.ContainsKey(ruleChange.Handle) ? deckDictionary[ruleChange.Handle] : 0;
                        }
                }
        }

        public void OnDisable() {
                // Clears the lock so a cooldown coroutine cut short while the tab was off cannot
                // leave input frozen when it returns.
                InputCooldown = false;
        }

        public void Update() {
                // Axis values beyond ±0.5 count as a press; horizontal is checked before vertical,
                // and a successful move returns, so one action happens per frame. A move with no
                // neighbour returns false and falls through to the next check.
                if (HasInputFocus && !InputCooldown) {
                        //Movement
                        float horizInput = ManualSingleton<Ralritor.InputManager>.Instance.GetAxis("Horizontal");
                        if (horizInput < -0.5f && MoveLeft())
                                return;
                        else if (horizInput > 0.5f && MoveRight())
                                return;

                        float vertInput = ManualSingleton<Ralritor.InputManager>.Instance.GetAxis("Vertical");
                        // Negative vertical input moves down the grid, to a higher row index.
                        if (vertInput < -0.5f && MoveDown())
                                return;
                        else if (vertInput > 0.5f && MoveUp())
                                return;

                        //Handling Actions
                        if (_matchSettingSelection.CanEditSettings) {
                                // OK steps the tile's value forward and Cancel back; either fires
                                // the tile's change handler, which rewrites the deck.
                                if (ManualSingleton<Ralritor.InputManager>.Instance.GetButtonDown("OK")) {
                                        SelectedTile.Select();
                                        StartCoroutine(MenuCooldown());
                                } else if (ManualSingleton<Ralritor.InputManager>.Instance.GetButtonDown("Cancel")) {
                                        SelectedTile.Deselect();
                                        StartCoroutine(MenuCooldown());
                                }
                        }
                }
        }

        bool MoveLeft() {
                if (SelectedTile.Left != null) {
                        SelectedTile.Unhighlight();
                        // Only the column changes; the Left link guarantees the new index exists
                        // in this row.
                        selectedCollumn--;
                        SelectedTile.Highlight();
                        StartCoroutine(MenuCooldown());
                        return true;
                }
                return false;
        }

        bool MoveRight() {
                if (SelectedTile.Right != null) {
                        SelectedTile.Unhighlight();
                        selectedCollumn++;
                        SelectedTile.Highlight();
                        StartCoroutine(MenuCooldown());
                        return true;
                }
                return false;
        }
        bool MoveUp() {
                if (SelectedTile.Up != null) {
                        SelectedTile.Unhighlight();
                        selectedRow--;
                        SelectedTile.Highlight();
                        StartCoroutine(MenuCooldown());
                        // Moving above the visible window scrolls it back a row: with bounds 1 and
                        // 5, moving to row 0 starts ScrollDown.
                        if (selectedRow < rowLowerBound)
                                StartCoroutine(ScrollDown());
                        else
                                StartCoroutine(MenuCooldown());
                        return true;
                }
                return false;
        }

        bool MoveDown() {
                if (SelectedTile.Down != null) {
                        SelectedTile.Unhighlight();
                        selectedRow++;
                        SelectedTile.Highlight();
                        // Reaching rowUpperBound scrolls the window: with the default bounds 0 and
                        // 4, selecting row 4 starts ScrollUp.
                        if (selectedRow >= rowUpperBound)
                                StartCoroutine(ScrollUp());
                        else
                                StartCoroutine(MenuCooldown());
                        return true;
                }
                return false;
        }

        IEnumerator ScrollDown() {
                // Shows the newly selected row, shifts both bounds down, tweens the container to
                // rowLowerBound * -yOffset over 0.2 s, then hides the row that left the bottom:
                // bounds 1/5 become 0/4, the container returns to y 0 and row 4 is hidden.
                InputCooldown = true;
                foreach (var tile in tiles[selectedRow])
                        tile.gameObject.SetActive(true);
                rowUpperBound--;
                rowLowerBound--;
                LeanTween.moveLocalY(_cardTileContainer.gameObject, rowLowerBound * -yOffset, 0.2f);
                yield return new WaitForSeconds(0.2f);
                foreach (var tile in tiles[rowUpperBound])
                        tile.gameObject.SetActive(false);
                InputCooldown = false;
        }

        IEnumerator ScrollUp() {
                // Mirror of ScrollDown: with bounds 0/4 and row 4 selected, row 4 is shown, bounds
                // become 1/5, the container tweens to y 2.6 and row 0 (rowLowerBound - 1) is
                // hidden after the tween, with input locked throughout.
                InputCooldown = true;
                foreach (var tile in tiles[selectedRow])
                        tile.gameObject.SetActive(true);
                rowUpperBound++;
                rowLowerBound++;
                LeanTween.moveLocalY(_cardTileContainer.gameObject, rowLowerBound * -yOffset, 0.2f);
                yield return new WaitForSeconds(0.2f);
                foreach (var tile in tiles[rowLowerBound - 1])
                        tile.gameObject.SetActive(false);
                InputCooldown = false;
        }

        IEnumerator MenuCooldown() {
                // Locks input for 0.2 s after each action so a held stick or button does not
                // repeat every frame.
                InputCooldown = true;
                yield return new WaitForSeconds(0.2f);   // Cooldown in secs
                InputCooldown = false;
        }
}
