/*
 * Runs a settings-menu entry that steps through the resolution list held by the Settings singleton
 * and shows the chosen entry as width x height with its refresh rate. Awake must run before
 * CurrentResolution is set, because the setter searches that list for a match. A value that is not
 * in the list is kept separately with index -1, and the first Next or Previous then jumps into the
 * list. Selection swaps text colours and shows or hides the arrow container.
 */
using UnityEngine;

namespace Ralritor.Overruled.SettingsMenu
{
    public class ResolutionMenuItem : SettingsMenuItem
    {
        [SerializeField]
        private TextMesh _resolutionText;
        [SerializeField]
        private Color _selectedItemColour;
        [SerializeField]
        private Color _deselectedItemColour;
        [SerializeField]
        private GameObject _arrowContainer;
        [SerializeField]
        private GameObject _leftArrow;
        [SerializeField]
        private GameObject _rightArrow;

        private Resolution[] _resolutions;
        private bool _leftArrowFlash;
        private bool _rightArrowFlash;

        private Resolution _resolution;
        /// <summary>
        /// A value of -1 means the current resolution matches no listed entry, and
        /// CurrentResolution then returns the stored _resolution.
        /// </summary>
        private int _selectedResolutionIndex = -1;

        private float _arrowFlashTime = 0.2f;
        private float _arrowFlashCurrentTimer = 0.2f;

        public Resolution CurrentResolution
        {
            get
            {
                // A listed entry is returned from the array rather than the assigned value, so the
                // two agree on all three matched fields.
                if(_selectedResolutionIndex < 0)
                {
                    return _resolution;
                }

                return _resolutions[_selectedResolutionIndex];
            }
            set
            {
                _resolution = value;
                // The index is recomputed against the new value, so an unlisted resolution gives
                // -1.
                _selectedResolutionIndex = getResolutionIndex();
                UpdateResolution();
            }
        }

        private int getResolutionIndex()
        {
            for(int i = 0; i < _resolutions.Length; ++i)
            {
                // Matched on width, height and refresh rate, so the entry shown is the one saved.
                if(_resolutions[i].width == _resolution.width && _resolutions[i].height == _resolution.height && _resolutions[i].refreshRate == _resolution.refreshRate)
                {
                    return i;
                }
            }

            // No entry matched width, height and refresh rate.
            return -1;
        }

        private void UpdateResolution()
        {
            var r = CurrentResolution;
            // Example: width 1920, height 1080 and refresh 60 render as 1920x1080 (60Hz).
            _resolutionText.text = string.Format("{0}x{1} ({2}Hz)", r.width, r.height, r.refreshRate);
        }

        public override bool IsEnabled
        {
            get { return true; }
        }

        void Awake()
        {
            _resolutions = Settings.Instance.Resolutions;
        }

        public override void Select()
        {
            base.Select();
            _resolutionText.color = _selectedItemColour;
            _arrowContainer.gameObject.SetActive(true);
        }

        public override void Deselect()
        {
            base.Deselect();
            _resolutionText.color = _deselectedItemColour;
            _arrowContainer.gameObject.SetActive(false);
        }

        public override void Next()
        {
            SoundManager.Instance.Play("MenuForward");
            // From -1, Next moves to index 0, the first listed entry.
            _selectedResolutionIndex++;
            if(_selectedResolutionIndex >= _resolutions.Length)
            {
                _selectedResolutionIndex = 0;
            }

            UpdateResolution();
        }

        public override void Previous()
        {
            SoundManager.Instance.Play("MenuForward");
            // From -1, Previous gives -2, which wraps to the last entry.
            _selectedResolutionIndex--;
            if(_selectedResolutionIndex < 0)
            {
                _selectedResolutionIndex = _resolutions.Length - 1;
            }

            UpdateResolution(); 
        }
    }
}
