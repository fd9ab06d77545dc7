/*
 * A settings entry whose label turns yellow on select and white on deselect; Next and Previous do
 * nothing here.
 */
using UnityEngine;

namespace Ralritor.Overruled.SettingsMenu {
    public class SettingsMenuItem : UIMenuItem {

        [SerializeField]
        protected TextMesh ItemLabel;

        public SettingsMenuItem() {
        }

        public virtual void Next() {}
        public virtual void Previous() {}

        public override void Select() {
            base.Select();
            ItemLabel.color = Color.yellow;
        }

        public override void Deselect() {
            base.Deselect();
            ItemLabel.color = Color.white;
        }
    }
}
