namespace Ralritor.Infrastructure
{
	/// <summary>
	/// The platform's save storage. Paths are relative to the platform's save folder.
	/// </summary>
	public interface ILoadSave
	{
		bool FileExists(string filePath);

		SaveResult Save(object saveObject, string filePath);

		SaveResult SaveEncrypted(object saveObject, string filePath, string key);

		LoadResult Load<T>(out T loadObject, string filePath);

		LoadResult LoadEncrypted<T>(out T loadObject, string filePath, string key);
	}
}
