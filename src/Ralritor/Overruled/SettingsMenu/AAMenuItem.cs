/*
 * Runs a settings-menu entry that cycles an anti-aliasing level through every value of the
 * AntiAliasingLevel enum and shows the level's name in a text mesh. Next and Previous step the
 * level forward or back with wrap-around and then play a menu sound. Any assignment to
 * AntiAliasing, from here or from outside, refreshes the displayed text. Select and Deselect show
 * or hide the optional selection arrows, and after the base call they copy ItemLabel's colour onto
 * the level text.
 */
using UnityEngine;
using Ralritor;

namespace Ralritor.Overruled.SettingsMenu
{
    public class AAMenuItem : SettingsMenuItem
    {
        [SerializeField]
        private TextMesh _aaLevelText;
        [SerializeField]
        private GameObject _selectionArrows;

        private AntiAliasingLevel _antiAliasing;
        public AntiAliasingLevel AntiAliasing
        {
            get
            {
                return _antiAliasing;
            }
            set
            {
                _antiAliasing = value;
                // The text is redrawn on every assignment, even when the value is unchanged.
                UpdateAntiAliasing();
            }
        }

        private void UpdateAntiAliasing()
        {
            _aaLevelText.text = AntiAliasing.ToString();
        }

        public override void Select()
        {
            base.Select();
            _aaLevelText.color = ItemLabel.color;
            
            // The arrows are optional, so a missing reference is skipped.
            if(_selectionArrows)
            {
                _selectionArrows.gameObject.SetActive(true);
            }
        }

        public override void Deselect()
        {
            base.Deselect();
            _aaLevelText.color = ItemLabel.color;

            if(_selectionArrows)
            {
                _selectionArrows.gameObject.SetActive(false);
            }
        }

        public override bool IsEnabled
        {
            get { return base.IsEnabled; }
        }

        public override void Next()
        {
            NextAntiAliasing();
            SoundManager.Instance.Play("MenuForward");
        }

        public override void Previous()
        {
            PreviousAntiAliasing();
            SoundManager.Instance.Play("MenuForward");
        }

        private void NextAntiAliasing()
        {
            // build this dynamically if possible so I don't have to edit it for additional AAs.
            var levels = (AntiAliasingLevel[])System.Enum.GetValues(typeof(AntiAliasingLevel));
            // If the current value is not among the enum values, index stays 0 and the step lands
            // on the second value. The order is the enum's value order as returned by GetValues.
            int index = 0;
            for (int i = 0; i < levels.Length; i++)
            {
                if (levels[i] == AntiAliasing)
                {
                    index = i;
                    break;
                }
            }

            index++;
            // Wrap-around example: with four levels and the current one at index 3, index becomes
            // 4 and resets to 0.
            if (index >= levels.Length)
            {
                index = 0;
            }

            AntiAliasing = levels[index];
        }

        private void PreviousAntiAliasing()
        {
            // build this dynamically if possible so I don't have to edit it for additional AAs.
            var levels = (AntiAliasingLevel[])System.Enum.GetValues(typeof(AntiAliasingLevel));
            int index = 0;
            for (int i = 0; i < levels.Length; i++)
            {
                if (levels[i] == AntiAliasing)
                {
                    index = i;
                    break;
                }
            }

            index--;

            // Stepping back from index 0 gives -1, which wraps to the last value, for example
            // index 3 of four.
            if (index < 0)
            {
                index = levels.Length - 1;
            }

            AntiAliasing = levels[index];
        }
    }
}
