/*
 * Runs a settings-menu checkbox for fullscreen. Use flips IsFullScreen, and every assignment shows
 * or hides the check mark to match. The item always reports itself enabled, and selection swaps
 * the label between two inspector-set colours.
 */
using UnityEngine;

namespace Ralritor.Overruled.SettingsMenu
{
    public class FullscreenMenuItem : SettingsMenuItem
    {
        [SerializeField]
        private TextMesh _fullscreenText;
        [SerializeField]
        private GameObject _fullscreenCheck;

        [SerializeField]
        private Color _selectedItemColour;
        [SerializeField]
        private Color _deselectedItemColour;

        private bool _isFullScreen;
        public bool IsFullScreen
        {
            get
            {
                return _isFullScreen;
            }
            set
            {
                _isFullScreen = value;
                UpdateCheckbox();
            }
        }

        public override bool IsEnabled
        {
            // Reports enabled whatever the base class would say.
            get { return true; }
        }

        void Start()
        {
            // Syncs the check mark with a value that never went through the setter, such as the
            // default false.
            _fullscreenCheck.gameObject.SetActive(IsFullScreen);
        }

        private void UpdateCheckbox()
        {
            _fullscreenCheck.gameObject.SetActive(IsFullScreen);
        }

        public override void Use()
        {
            base.Use();

            // Goes through the property so the checkbox updates. The base Use runs first.
            IsFullScreen = !IsFullScreen;
        }

        public override void Select()
        {
            base.Select();
            _fullscreenText.color = _selectedItemColour;
        }

        public override void Deselect()
        {
            base.Deselect();
            _fullscreenText.color = _deselectedItemColour;
        }
    }
}
