/*
 * Runs a settings-menu entry that holds a value from 0 to 1, shows it on a progress bar, and steps
 * it by a tenth with Next and Previous. Every assignment to Progress clamps the value, notifies
 * OnProgressChanged subscribers and then updates the bar. Selecting turns the bar yellow and shows
 * the optional arrows, and deselecting turns it green and hides them.
 */
using UnityEngine;
using Ralritor;

namespace Ralritor.Overruled.SettingsMenu
{
    public class BarMenuItem : SettingsMenuItem
    {
        public System.Action<BarMenuItem> OnProgressChanged;
        [SerializeField]
        private UIProgressBar _progressBar;
        [SerializeField]
        private GameObject _selectionArrows;

        private float _progress;

        /// <summary>
        /// A value between 0 and 1.
        /// </summary>
        public float Progress
        {
            get
            {
                return _progress;
            }
            set
            {
                // Clamping stops repeated steps at the ends. At 1, Next computes 1.1 and stores 1,
                // and the callback still fires.
                _progress = Mathf.Clamp(value, 0f, 1f);
                UpdateProgress();
            }
        }

        private void UpdateProgress()
        {
            // Listeners run before the bar is redrawn and read the new value through the item
            // passed in.
            if(OnProgressChanged != null)
            {
                OnProgressChanged(this);
            }

            if(_progressBar)
            {
                _progressBar.SetProgress(_progress);
            }
        }

        public override void Next()
        {
            // Steps are added in floating point, so after several presses the value may differ
            // slightly from an exact multiple of 0.1.
            Progress += 0.100f;
        }

        public override void Previous()
        {
            Progress -= 0.100f;
        }

        public override void Select()
        {
            base.Select();
            _progressBar.Colour = Color.yellow;

            if(_selectionArrows)
            {
                _selectionArrows.gameObject.SetActive(true);
            }
        }

        public override void Deselect()
        {
            base.Deselect();
            _progressBar.Colour = Color.green;

            if(_selectionArrows)
            {
                _selectionArrows.gameObject.SetActive(false);
            }
        }
    }
}
