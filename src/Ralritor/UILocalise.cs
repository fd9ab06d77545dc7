/*
 * Replaces the text of a UILabel, or failing that a TextMesh, on the same object with localised
 * text from Localisation. The object's own text serves as the key when none is set.
 */
using UnityEngine;

namespace Ralritor
{
	/// <summary>
	/// Attaching this script to a UILabel will make it pull the localized text.
	/// </summary>

	[AddComponentMenu("Ralritor/UILocalise")]
	public class UILocalise : MonoBehaviour
	{
		public string _key;
	
		bool _started = false;

		void OnEnable()
		{
			// Skips the enable that comes before Start, so text is localised once at start and
			// again on each later re-enable.
			if ( _started == true )
			{
				Localise();
			}
		}

		void Start()
		{
			_started = true;
			Localise();
		}

		public void Localise ()
		{
			if ( Localisation.Exists() == false )
				return;

            UILabel uiLabel = gameObject.GetComponent<UILabel>();
			if ( uiLabel != null )
			{
				if ( string.IsNullOrEmpty(_key) )
				{
					// The original text is stored as the key, so later calls look up that key and
					// not the already translated text.
					_key = uiLabel.Text;
				}

				if ( string.IsNullOrEmpty(_key) == false )
				{
					// Get a random string if the key has variants
					string text = Localisation.Instance.GetRandomText(_key);
					
					if ( string.IsNullOrEmpty(text) == false )
						uiLabel.Text = text;
				}
			}
			else
			{
				TextMesh textMesh = gameObject.GetComponent<TextMesh>();
				if ( textMesh != null )
				{
					if ( string.IsNullOrEmpty(_key) )
					{
						_key = textMesh.text;
					}
		        
					if ( string.IsNullOrEmpty(_key) == false )
					{
						string text = Localisation.Instance.GetRandomText(_key);			
						if ( string.IsNullOrEmpty(text) == false )
							textMesh.text = text;
					}
				}

			}
		}
	}
}
