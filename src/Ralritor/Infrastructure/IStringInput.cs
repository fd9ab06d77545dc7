namespace Ralritor.Infrastructure
{
	/// <summary>
	/// Text entry for the platform. Update is called once a frame while the game runs.
	/// </summary>
	public interface IStringInput
	{
		/// <summary>
		/// True when the platform draws its own on-screen keyboard.
		/// </summary>
		bool IsOverlay { get; }

		void BeginCapture(string initialString);

		void Update();

		string GetString();

		void SetString(string value);

		string EndCapture();
	}
}
