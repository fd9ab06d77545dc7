namespace Ralritor.Infrastructure
{
	/// <summary>
	/// Outcome of reading a save file; a missing or unreadable file is Failed.
	/// </summary>
	public enum LoadResult
	{
		Successful,
		Failed
	}
}
