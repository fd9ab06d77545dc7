/// <summary>
/// Multisample anti-aliasing; each value is the sample count given to QualitySettings.
/// </summary>
public enum AntiAliasingLevel
{
	Off = 0,
	X2 = 2,
	X4 = 4,
	X8 = 8
}
