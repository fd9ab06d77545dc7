namespace Ralritor
{
	/// <summary>
	/// How a player gives input: the keyboard, a pad, or a player on another machine.
	/// </summary>
	public enum InputType
	{
		Keyboard,
		Controller,
		Remote
	}
}
