/*
 * A menu tile whose value steps through a fixed list of integers, shown as text or as an on/off
 * object, with 0 treated as disabled. Select and Deselect move the index forward or back with
 * wraparound and raise OnSettingChanged, while assigning Value only updates the display.
 */
using UnityEngine;

public class MatchSettingTile : UITile {
        public delegate void OnSettingChangedHandler(MatchSettingTile settingsTile);
        public event OnSettingChangedHandler OnSettingChanged;
        // General
        [SerializeField] protected TextMesh ItemLabel;
        [SerializeField] protected TextMesh _valueText;
        public string MetaData { get; set; } //Use to store whatever extra information this setting might need

        // If this is available
        [SerializeField] protected GameObject _toggleObject;

        // If this is a number
        protected int _valueIndex;
        /// <summary>
        /// The current value is _possibleValues[_valueIndex], so this list must not be empty.
        /// </summary>
        [SerializeField] protected int[] _possibleValues = new int[] { 0, 1 };

        public bool Disabled {
                get { return _possibleValues[_valueIndex] == 0; }
        }
        public int Value {
                get { return _possibleValues[_valueIndex]; }
                // Picks the first matching entry; a value not in the list is ignored and both
                // index and display stay as they were.
                set {
                        for (int i = 0; i < _possibleValues.Length; i++) {
                                if (_possibleValues[i] == value) {
                                        _valueIndex = i;
                                        updateValue();
                                        break;
                                }
                        }
                }
        }

        public string LabelText { set { ItemLabel.text = value; } }

        protected void updateValue() {
                bool disabled = Disabled;
                // A value of 0 shows the word Disabled and hides the toggle object.
                if (_valueText) _valueText.text = disabled ? "Disabled" : Value.ToString();
                if (_toggleObject) _toggleObject.SetActive(!disabled);
        }

        public override void Highlight() {
                LeanTween.scale(this.gameObject, new Vector3(1.05f, 1.05f, 1.05f), 0.3f); //1.05
                ItemLabel.color = Color.yellow;
                if (_valueText)
                        _valueText.color = Color.yellow;
        }
        public override void Unhighlight() {
                LeanTween.scale(this.gameObject, new Vector3(1f, 1f, 1f), 0.2f);
                ItemLabel.color = Color.white;
                if (_valueText)
                        _valueText.color = Color.white;
        }

        public override void Select() {
                // Wraps forward: with {0, 1}, index 1 goes back to 0.
                _valueIndex = (_valueIndex + 1 >= _possibleValues.Length) ? 0 : _valueIndex + 1;
                updateValue();
                SetDirty();
        }

        public override void Deselect() {
                // Wraps backward: index 0 moves to the last entry.
                _valueIndex = (_valueIndex - 1 < 0) ? _possibleValues.Length - 1 : _valueIndex - 1;
                updateValue();
                SetDirty();
        }

        protected void SetDirty() {
                if (OnSettingChanged != null)
                        OnSettingChanged(this);
        }
}
