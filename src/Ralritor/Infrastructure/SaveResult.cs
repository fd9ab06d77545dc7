namespace Ralritor.Infrastructure
{
	/// <summary>
	/// Outcome of writing a save file.
	/// </summary>
	public enum SaveResult
	{
		Successful,
		Failed
	}
}
