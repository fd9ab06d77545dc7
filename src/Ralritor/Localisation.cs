using System;
using System.Collections.Generic;
using UnityEngine;

namespace Ralritor
{
	/// <summary>
	/// Localization manager.
	/// </summary>
	[AddComponentMenu("Ralritor/Localisation")]
	public class Localisation : ManualSingleton<Localisation>
	{
		/// <summary>
		/// List of all the available languages.
		/// </summary>

		[SerializeField] TextAsset[] _languages;
		
		public string DefaultLanguage = "English";

		Dictionary<string, string>	_languageData				= new Dictionary<string, string>();
		Dictionary<string, int>		_keyVariantCounters			= new Dictionary<string, int>();
		string						_currentLanguage			= string.Empty;

		// Names of all the serialised languages.
		public string[] LanguageNames
		{
			get
			{
				List<string> names = new List<string>();
				foreach (TextAsset language in _languages)
				{
					names.Add(language.name);
				}
				return names.ToArray();
			}
		}

		// Current language being used.
		public string CurrentLanguage
		{
			set
			{
				// Setting the same name again does nothing, so a loaded language is not reloaded.
				if (_currentLanguage != value)
				{
					// Not specifying a language will simply clear it
					if ( string.IsNullOrEmpty(value) == false)
					{
						// First check all of the serialised languages
						if ( _languages != null )
						{
							for (int i = 0; i < _languages.Length; i++)
							{
								var language = _languages[i];
								if ( language != null && language.name == value)
								{
									this.Load(language);
									return;
								}
							}
						}

						// If we reach here, we haven't found it in our serialised list
						// Let's check the resources folder
						TextAsset	asset = Resources.Load(value, typeof(TextAsset)) as TextAsset;
						if ( asset != null )
						{
							Load(asset);
							return;
						}
					}

					// If we're here, either we've not specified a valid language
					// or we didn't find it ... so let's nuke the current language
					_currentLanguage = string.Empty;
					_languageData.Clear();
					_keyVariantCounters.Clear();
				}
			}

			get
			{
				return _currentLanguage;
			}
		}

		void Load (TextAsset asset)
		{
			_currentLanguage = asset.name;
			ByteReader reader = new ByteReader(asset);
			// Variant counts are cached per language, so they must be cleared whenever the data is
			// replaced.
			_languageData = reader.ReadDictionary();
			_keyVariantCounters.Clear();

			// Localise every single localised text object
			var localisedTexts = FindObjectsOfType<UILocalise>();
			foreach(var localisedText in localisedTexts)
			{
				localisedText.Localise();
			}
		}

		public string[] GetAvailableLanguages()
		{
			List<string> list = new List<string>();
			for (int i = 0; i < _languages.Length; i++) 
			{
				list.Add(_languages[i].name);
			}
			return list.ToArray();
		}

		public string GetRandomText(string key)
		{
			// Special characters for random values
			if ( key.Length > 1 && key[0] == '{' && key[key.Length - 1] == '}' )
			{
				int variationCount = GetVariationCount(key);
				if ( variationCount > 0 )
				{
					// Range's upper bound is exclusive for ints, so this yields 1 to
					// variationCount inclusive.
					string randomNumber = UnityEngine.Random.Range(1, variationCount + 1).ToString();
					return GetText(key + '#' + randomNumber);
				}
				else
				{
					// If there are no available keys then just return the key
					return key;
				}
			}
			else
			{
				return GetText(key);
			}
		}

		int GetVariationCount(string key)
		{
			int result;
			if (_keyVariantCounters.TryGetValue(key, out result))
				return result;

			result = 0;

			int index = 1;
			bool valueKeyExists;

			// Counts consecutive variants starting at #1; a gap stops the count, so with #1, #2
			// and #4 the result is 2.
			do
			{
				string newKey = key + "#" + index.ToString();
				string value = this.GetText(newKey);
				// A missing key comes back as itself, so equality means "not found".
				valueKeyExists = value != newKey;

				if(valueKeyExists)
				{
					result = index;
				}
				++index;

			} while ( valueKeyExists == true );

			_keyVariantCounters[key] = result;
			return result;
		}

		public string GetText(string key)
		{
			string result;
			// Returns the key itself when untranslated, so callers always get a non-null string
			// for a non-null key.
			return _languageData.TryGetValue(key, out result) ? result : key;
		}

		public static string LocalisedText(string key)
		{
			if ( Localisation.Exists() )
				return Localisation.Instance.GetText(key);
			return key;
		}
		public static string RandomLocalisedText(string key)
		{
			if ( Localisation.Exists() )
				return Localisation.Instance.GetRandomText(key);
			return key;
		}

		public override void OnSingletonCreate()
		{
			base.OnSingletonCreate();

			// If the language has not been set, set it to the default language
			if ( string.IsNullOrEmpty(CurrentLanguage) )
				CurrentLanguage = DefaultLanguage;
		}

		public static void SetLanguage(SystemLanguage language)
		{
			Localisation.Instance.CurrentLanguage = language.ToString();
		}
	}
}
