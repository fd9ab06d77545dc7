/*
 * Runs a settings-menu entry that cycles through the languages reported by the Localisation
 * singleton and applies each one at once. Initialise must run before Next, Previous or
 * LanguageName. It fills the language list, finds the index of the current language, and writes
 * that language, upper-cased, to the label. Next and Previous step the index with wrap-around,
 * update the label, set Localisation's current language and then play a menu sound.
 */
using UnityEngine;
using Ralritor;

namespace Ralritor.Overruled.SettingsMenu
{
    public class LanguageMenuItem : SettingsMenuItem
    {
        [SerializeField]
        private UILabel _languageLabel;
        [SerializeField]
        private GameObject _selectionArrows;
        
        private string[] _availableLanguages;
        private int _currentIndex;

        public string LanguageName
        {
            get
            {
                // Throws if Initialise has not run or if the list is empty.
                return _availableLanguages[_currentIndex];
            }
        }

        public void Initialise()
        {
            string currentLanguage = Localisation.Instance.CurrentLanguage;

            _availableLanguages = Localisation.Instance.GetAvailableLanguages();
            // If the current language is not in the list, _currentIndex keeps its previous value
            // (0 on first use), while the label still shows the current language.
            for (int i = 0; i < _availableLanguages.Length; ++i)
            {
                if (_availableLanguages[i] == currentLanguage)
                {
                    _currentIndex = i;
                    break;
                }
            }
            _languageLabel.Text = currentLanguage.ToUpper();
        }

        public override void Select()
        {
            base.Select();
            _languageLabel.TextMesh.color = ItemLabel.color;

            if(_selectionArrows)
            {
                _selectionArrows.gameObject.SetActive(true);
            }
        }

        public override void Deselect()
        {
            base.Deselect();
            _languageLabel.TextMesh.color = ItemLabel.color;

            if (_selectionArrows)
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
            NextLanguage();
            SoundManager.Instance.Play("MenuForward");
        }

        public override void Previous()
        {
            PreviousLanguage();
            SoundManager.Instance.Play("MenuForward");
        }

        private void NextLanguage()
        {
            _currentIndex++;
            // Example: with three languages, index 2 steps to 3 and wraps to 0.
            if (_currentIndex >= _availableLanguages.Length)
            {
                _currentIndex = 0;
            }

            _languageLabel.Text = _availableLanguages[_currentIndex].ToUpper();
            // The change is applied to Localisation immediately; this item has no separate confirm
            // step.
            Localisation.Instance.CurrentLanguage = _availableLanguages[_currentIndex];
        }

        private void PreviousLanguage()
        {
            _currentIndex--;
            // Example: with three languages, stepping back from 0 lands on index 2.
            if (_currentIndex < 0)
            {
                _currentIndex = _availableLanguages.Length - 1;
            }

            _languageLabel.Text = _availableLanguages[_currentIndex].ToUpper();
            Localisation.Instance.CurrentLanguage = _availableLanguages[_currentIndex];
        }
    }
}
