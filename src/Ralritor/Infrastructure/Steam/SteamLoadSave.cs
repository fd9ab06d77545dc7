/*
 * Implements ILoadSave by resolving every relative path against Unity's Application.dataPath and
 * passing the work to LocalLoadSave for plain and encrypted save and load. The cloud members
 * report whether Steam remote storage is enabled. Cloud save and load return failure results
 * without storing or reading anything. Instances come only from Create because the constructor is
 * protected.
 */
using Ralritor.Infrastructure;
using JsonFx.Json;
using Steamworks;
using System.IO;

namespace Ralritor.Infrastructure.Steam
{
	public class SteamLoadSave : ILoadSave
	{
		protected SteamLoadSave()
		{
		}

		public static SteamLoadSave Create()
		{
			return new SteamLoadSave();
		}

		#region ILoadSave Members

		public bool FileExists(string filePath)
		{
			// With Path.Combine, "saves/slot1.json" becomes dataPath/saves/slot1.json, and an
			// absolute path is returned unchanged.
			filePath = Path.Combine(UnityEngine.Application.dataPath, filePath);
			return File.Exists(filePath);
		}

		public SaveResult Save(object saveObject, string filePath)
		{
			filePath = Path.Combine(UnityEngine.Application.dataPath, filePath);
			return LocalLoadSave.Save(saveObject, filePath);
		}

		public SaveResult SaveEncrypted(object saveObject, string filePath, string key)
		{
			filePath = Path.Combine(UnityEngine.Application.dataPath, filePath);
			return LocalLoadSave.SaveEncrypted(saveObject, filePath, key);
		}

		public LoadResult Load<T>(out T loadObject, string filePath)
		{
			filePath = Path.Combine(UnityEngine.Application.dataPath, filePath);
			// LocalLoadSave takes the path before the out parameter, the reverse of this
			// interface's order.
			return LocalLoadSave.Load<T>(filePath, out loadObject);
		}

		public LoadResult LoadEncrypted<T>(out T loadObject, string filePath, string key)
		{
			filePath = Path.Combine(UnityEngine.Application.dataPath, filePath);
			return LocalLoadSave.LoadEncrypted<T>(filePath, out loadObject, key);
		}

		#endregion ILoadSave Members

		#region ICloudSave Members

		public bool HasCloudService
		{
			get
			{
				// Cloud storage counts as available only when Steam enables it for both the app
				// and the user's account.
				return SteamRemoteStorage.IsCloudEnabledForApp() && SteamRemoteStorage.IsCloudEnabledForAccount();
			}
		}

		public SaveResult CloudSave(object saveObject, string filename)
		{
			return SaveResult.Failed;
		}

		public LoadResult CloudLoad<T>(out T loadObject, string filename)
		{
			loadObject = default(T);
			return LoadResult.Failed;
		}
		#endregion ICloudSave Members
	}
}
