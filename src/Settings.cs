using System;
using UnityEngine;
using Ralritor;
using Ralritor.Infrastructure;

/// <summary>
/// The player's machine settings: screen, anti-aliasing, channel volumes and language. Init loads
/// the saved file (or takes the current values) and applies it; the setters record and apply, and
/// only Save writes the file.
/// </summary>
public class Settings : ManualSingleton<Settings>
{
	[SerializeField]
	private string SettingsPath = "userSettings.dat";

	private SavedSettings _saved;

	/// <summary>
	/// The file's shape. An empty Language means the platform's language.
	/// </summary>
	[Serializable]
	public class SavedSettings
	{
		public int Width;
		public int Height;
		public int RefreshRate;
		public bool FullScreen;
		public AntiAliasingLevel AntiAliasing;

		public float MusicVolume = 1f;
		public float FXVolume = 1f;
		public float VOVolume = 1f;

		public string Language = string.Empty;
	}

	public Resolution CurrentResolution
	{
		get { return new Resolution { width = _saved.Width, height = _saved.Height, refreshRate = _saved.RefreshRate }; }
	}

	public bool IsFullScreen
	{
		get { return _saved.FullScreen; }
	}

	public AntiAliasingLevel AntiAliasing
	{
		get { return _saved.AntiAliasing; }
	}

	public Resolution[] Resolutions
	{
		get { return Screen.resolutions; }
	}

	public void Init()
	{
		SavedSettings saved = null;
		if (Environment.LoadSave == null || Environment.LoadSave.Load<SavedSettings>(out saved, SettingsPath) != LoadResult.Successful || saved == null)
		{
			Debug.Log("No saved settings, using the current ones");
			saved = currentSettings();
		}
		_saved = saved;

		applyGraphics();
		applyVolumes();
		applyLanguage();
	}

	public void Save()
	{
		if (Environment.LoadSave == null)
		{
			Debug.LogWarning("No LoadSave interface for current platform");
			return;
		}

		if (Environment.LoadSave.Save(_saved, SettingsPath) == SaveResult.Successful)
			Debug.Log(string.Format("Saved the settings to {0}", SettingsPath));
		else
			Debug.LogWarning(string.Format("Failed to save the settings to {0}", SettingsPath));
	}

	public void SetVolumeSettings(float music, float fx, float vo)
	{
		_saved.MusicVolume = music;
		_saved.FXVolume = fx;
		_saved.VOVolume = vo;
		applyVolumes();
	}

	public void SaveGraphicOptions(Resolution resolution, bool isFullScreen, AntiAliasingLevel antiAliasing)
	{
		_saved.Width = resolution.width;
		_saved.Height = resolution.height;
		_saved.RefreshRate = resolution.refreshRate;
		_saved.FullScreen = isFullScreen;
		_saved.AntiAliasing = antiAliasing;
		applyGraphics();
	}

	/// <summary>
	/// Takes a language name as Localisation names them, e.g. "French".
	/// </summary>
	public void SetLanguage(string language)
	{
		_saved.Language = language;
		applyLanguage();
	}

	private SavedSettings currentSettings()
	{
		Resolution r = Screen.currentResolution;
		float[] volumes = SoundManager.Instance.ChannelVolumes;
		return new SavedSettings
		{
			Width = r.width,
			Height = r.height,
			RefreshRate = r.refreshRate,
			FullScreen = Screen.fullScreen,
			AntiAliasing = (AntiAliasingLevel)QualitySettings.antiAliasing,
			MusicVolume = volumes[(int)SoundManager.Channel.Music],
			FXVolume = volumes[(int)SoundManager.Channel.FX],
			VOVolume = volumes[(int)SoundManager.Channel.VO]
		};
	}

	private void applyGraphics()
	{
		// A file with no size keeps the current screen size.
		if (_saved.Width > 0 && _saved.Height > 0)
		{
			Screen.SetResolution(_saved.Width, _saved.Height, _saved.FullScreen, _saved.RefreshRate);
		}
		QualitySettings.antiAliasing = (int)_saved.AntiAliasing;
	}

	private void applyVolumes()
	{
		float[] volumes = SoundManager.Instance.ChannelVolumes;
		volumes[(int)SoundManager.Channel.Music] = Mathf.Clamp01(_saved.MusicVolume);
		volumes[(int)SoundManager.Channel.FX] = Mathf.Clamp01(_saved.FXVolume);
		volumes[(int)SoundManager.Channel.VO] = Mathf.Clamp01(_saved.VOVolume);
	}

	/// <summary>
	/// The saved language if it names one, else the platform's.
	/// </summary>
	private void applyLanguage()
	{
		SystemLanguage language;
		if (string.IsNullOrEmpty(_saved.Language) || !Enum.TryParse<SystemLanguage>(_saved.Language, out language))
		{
			language = Environment.Instance.Language;
		}
		Localisation.SetLanguage(language);
	}
}
