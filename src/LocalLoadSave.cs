using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using JsonFx.Json;
using UnityEngine;
using Ralritor.Infrastructure;

/// <summary>
/// Saves objects as JSON files on this machine. Nothing here throws: a missing, unreadable or
/// malformed file gives Failed and a default object.
/// </summary>
public static class LocalLoadSave
{
	public static SaveResult Save(object saveObject, string filePath)
	{
		string json;
		if (!Serialize(saveObject, out json))
		{
			return SaveResult.Failed;
		}
		return writeFile(filePath, Encoding.UTF8.GetBytes(json));
	}

	/// <summary>
	/// AES with a key hashed from the given key string; a fresh random IV goes in front of the
	/// cipher text. An empty key fails rather than saving unprotected.
	/// </summary>
	public static SaveResult SaveEncrypted(object saveObject, string filePath, string key)
	{
		string json;
		if (string.IsNullOrEmpty(key) || !Serialize(saveObject, out json))
		{
			return SaveResult.Failed;
		}

		using (Aes aes = Aes.Create())
		{
			aes.Key = deriveKey(key);
			aes.GenerateIV();
			byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(json), aes.IV);

			byte[] data = new byte[aes.IV.Length + cipher.Length];
			Buffer.BlockCopy(aes.IV, 0, data, 0, aes.IV.Length);
			Buffer.BlockCopy(cipher, 0, data, aes.IV.Length, cipher.Length);
			return writeFile(filePath, data);
		}
	}

	public static LoadResult Load<T>(string filePath, out T loadObject)
	{
		loadObject = default(T);
		byte[] data = readFile(filePath);
		if (data == null)
		{
			return LoadResult.Failed;
		}
		return DeserializeJson<T>(Encoding.UTF8.GetString(data), out loadObject) ? LoadResult.Successful : LoadResult.Failed;
	}

	/// <summary>
	/// A wrong key or a tampered file fails the padding check or the JSON read, and gives Failed.
	/// </summary>
	public static LoadResult LoadEncrypted<T>(string filePath, out T loadObject, string key)
	{
		loadObject = default(T);
		byte[] data = string.IsNullOrEmpty(key) ? null : readFile(filePath);
		if (data == null)
		{
			return LoadResult.Failed;
		}

		string json;
		try
		{
			using (Aes aes = Aes.Create())
			{
				int ivLength = aes.BlockSize / 8;
				if (data.Length <= ivLength)
				{
					return LoadResult.Failed;
				}
				aes.Key = deriveKey(key);
				byte[] iv = new byte[ivLength];
				Buffer.BlockCopy(data, 0, iv, 0, ivLength);
				byte[] plain = aes.DecryptCbc(new ReadOnlySpan<byte>(data, ivLength, data.Length - ivLength), iv);
				json = Encoding.UTF8.GetString(plain);
			}
		}
		catch (CryptographicException e)
		{
			Debug.LogWarning(string.Format("Could not decrypt '{0}': {1}", filePath, e.Message));
			return LoadResult.Failed;
		}
		return DeserializeJson<T>(json, out loadObject) ? LoadResult.Successful : LoadResult.Failed;
	}

	/// <summary>
	/// False for empty text, bad JSON or a JSON null.
	/// </summary>
	public static bool DeserializeJson<T>(string json, out T result)
	{
		result = default(T);
		if (string.IsNullOrEmpty(json))
		{
			return false;
		}

		try
		{
			result = JsonReader.Deserialize<T>(json);
		}
		catch (Exception e)
		{
			Debug.LogWarning(string.Format("Could not read JSON as {0}: {1}", typeof(T).Name, e.Message));
			result = default(T);
			return false;
		}
		return result != null;
	}

	public static bool Serialize(object value, out string json)
	{
		json = null;
		try
		{
			json = JsonWriter.Serialize(value);
		}
		catch (Exception e)
		{
			Debug.LogWarning(string.Format("Could not write {0} as JSON: {1}", value == null ? "null" : value.GetType().Name, e.Message));
			return false;
		}
		return !string.IsNullOrEmpty(json);
	}

	private static byte[] deriveKey(string key)
	{
		return SHA256.HashData(Encoding.UTF8.GetBytes(key));
	}

	/// <summary>
	/// Creates the folder first, so a save into a new folder works.
	/// </summary>
	private static SaveResult writeFile(string filePath, byte[] data)
	{
		try
		{
			string folder = Path.GetDirectoryName(Path.GetFullPath(filePath));
			if (!string.IsNullOrEmpty(folder))
			{
				Directory.CreateDirectory(folder);
			}
			File.WriteAllBytes(filePath, data);
			return SaveResult.Successful;
		}
		catch (Exception e)
		{
			Debug.LogWarning(string.Format("Could not save '{0}': {1}", filePath, e.Message));
			return SaveResult.Failed;
		}
	}

	/// <summary>
	/// Null when the file is missing or cannot be read.
	/// </summary>
	private static byte[] readFile(string filePath)
	{
		try
		{
			return File.Exists(filePath) ? File.ReadAllBytes(filePath) : null;
		}
		catch (Exception e)
		{
			Debug.LogWarning(string.Format("Could not read '{0}': {1}", filePath, e.Message));
			return null;
		}
	}
}
