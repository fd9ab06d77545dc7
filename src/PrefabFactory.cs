/*
 * Caches prefabs loaded from Resources under a lookup name and instantiates them locally or over
 * the network, depending on the current network role. Spawn and SpawnAll first refresh the role,
 * then take the prefab from the cache, loading it by name on a miss. They instantiate it and pass
 * it to the optional callback; on the network path they also send an optional RPC on the new
 * object's networkView. Preload entries can be queued in the serialized list and loaded in one
 * pass. Spawn does nothing on a client, SpawnAll network-instantiates from a client too, and
 * SpawnLocal always instantiates locally.
 */
using UnityEngine;
using System.Collections.Generic;

public class PrefabFactory : ManualSingleton<PrefabFactory>
{
	public enum InstantiationPathType
	{
		LocalOnly,
		NetworkClient,
		NetworkHost
	}
	
	public delegate void SpawnGameObjectHandler(GameObject go);
	
	[SerializeField]
	InstantiationPathType _instantiationPath = InstantiationPathType.LocalOnly;
		
	public InstantiationPathType InstantiationPath
	{
		get { return _instantiationPath; }
		set { _instantiationPath = value; }
	}

	/// <summary>
	/// Maps lookup name to loaded prefab. The first successful load for a name wins, and later
	/// preloads under that name only log and return.
	/// </summary>
	private Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

	public List<PrefabPreloadItem> prefabPreloadItems = new List<PrefabPreloadItem>();

	[System.Serializable]
	public class PrefabPreloadItem
	{
		public string resourceName;
		public string resourceLocation;

		public PrefabPreloadItem() {}

		public PrefabPreloadItem(string resourceName, string resourceLocation) 
		{
			this.resourceName = resourceName;
			this.resourceLocation = resourceLocation;
		}
	}

	/// <summary>
	/// Host wins over connection count; with no connections the role is local, otherwise client.
	/// Spawn and SpawnAll call this first, so a value set through InstantiationPath is overwritten
	/// there.
	/// </summary>
	public void RefreshNetworkStatus()
	{
		if (Network.isServer) {
			_instantiationPath = InstantiationPathType.NetworkHost;
		} else if (Network.connections == null || Network.connections.Length <= 0) {
			_instantiationPath = InstantiationPathType.LocalOnly;
		} else {
			_instantiationPath = InstantiationPathType.NetworkClient;
		}
	}

	public string[] LoadedResources
	{
		get { 
			// Returns a new array on each call, so changing it leaves the cache untouched.
			string[] returnResourceNames = new string[prefabs.Count];
			prefabs.Keys.CopyTo(returnResourceNames, 0);
			return returnResourceNames;
		}
	}

	public void AddToPreloadQueue(string resourceName, string resourceLocation)
	{
		prefabPreloadItems.Add(new PrefabPreloadItem(resourceName, resourceLocation));
	}

	public void PreloadQueue()
	{
		foreach(PrefabPreloadItem item in prefabPreloadItems) {
			Preload(item);
		}

		// Cleared after the loop, so each queued item is tried at most once. Items whose load
		// failed are dropped, not retried.
		prefabPreloadItems.Clear();
	}

	public void Preload(PrefabPreloadItem preloadItem)
	{
		Preload(preloadItem.resourceName, preloadItem.resourceLocation);
	}

	public void Preload(string resourceName, string resourceLocation)
	{
		if (prefabs.ContainsKey(resourceName)) {
			Debug.Log("Item exists already for this resource name");
			return;
		}
		// On a null result the name stays unmapped and only an error is logged.
		GameObject loadedItem = Resources.Load<GameObject>(resourceLocation);

		if (loadedItem != null) {
			prefabs.Add(resourceName, loadedItem);
		} else {
			Debug.LogError(string.Format("Cannot preload resource at {0}, returned null prefab", resourceLocation));
		}
	}

	public void Preload(string resourceName)
	{
		// Uses the name as its own Resources path, which is what the cache-miss branches in the
		// spawn methods rely on.
		Preload(resourceName, resourceName);
	}

	public GameObject GetPrefab(string resourceName)
	{
		// The dictionary indexer throws KeyNotFoundException for a name that was never loaded.
		return prefabs[resourceName];
	}
	
	#region Spawn
	public void Spawn(string resourceName, Vector3 position)
	{
		// The shortcuts fill in identity rotation, an empty RPC name (meaning no RPC is sent) and
		// RPCMode.All, which goes unused while the name is empty.
		Spawn(resourceName, position, Quaternion.identity, null, string.Empty, RPCMode.All);
	}
	
	public void Spawn(string resourceName, Vector3 position, SpawnGameObjectHandler onSpawnObject)
	{
		Spawn(resourceName, position, Quaternion.identity, onSpawnObject, string.Empty, RPCMode.All);
	}
	
	public void Spawn(string resourceName, SpawnGameObjectHandler onSpawnObject, string rpcCall, RPCMode rpcMode, params object[] rpcArgs)
	{
		Spawn(resourceName, Vector3.zero, Quaternion.identity, onSpawnObject, rpcCall, rpcMode, rpcArgs);
	}
	
	public void Spawn(string resourceName, Vector3 position, SpawnGameObjectHandler onSpawnObject, string rpcCall, RPCMode rpcMode, params object[] rpcArgs)
	{
		Spawn(resourceName, position, Quaternion.identity, onSpawnObject, rpcCall, rpcMode, rpcArgs);
	}
	
	/// <summary>
	/// Summary: instantiates the given resource at the location and calls the
	/// spawn object delegate method.
	/// 
	/// Optional RPC callback is made at server if a valid string is passed
	/// </summary>
	/// <param name="resourceName">Resource name.</param>
	/// <param name="position">Position.</param>
	/// <param name="rotation">Rotation.</param>
	/// <param name="onSpawnObject">On spawn object.</param>
	/// <param name="rpcCall">Rpc call.</param>
	/// <param name="rpcMode">Rpc mode.</param>
	/// <param name="rpcArgs">Rpc arguments.</param>
	public void Spawn(string resourceName, Vector3 position, Quaternion rotation, SpawnGameObjectHandler onSpawnObject, string rpcCall, RPCMode rpcMode, params object[] rpcArgs)
	{
		RefreshNetworkStatus();
		
		if (_instantiationPath == InstantiationPathType.NetworkClient) {
			// client may only request objects are spawned, they will not call objects themselves as they
			// will be duplicated when the proper network instantiate call is made.
			return;
		}
		
		GameObject prefab;
		if (prefabs.ContainsKey(resourceName)) {
			prefab = prefabs[resourceName];
		} else {
			// If this load fails, Preload only logs, so the indexer on the next line throws
			// KeyNotFoundException.
			Preload(resourceName);
			prefab = prefabs[resourceName];
		}
		
		switch (_instantiationPath) {
		case InstantiationPathType.LocalOnly:
			GameObject spawnObject = Instantiate(prefab, position, rotation) as GameObject;
			if (onSpawnObject != null) {
				onSpawnObject(spawnObject);
			}
			break;
		case InstantiationPathType.NetworkHost:
			spawnObject = Network.Instantiate(prefab, position, rotation, 0) as GameObject;
			// The callback runs before the RPC is sent, so it sees the object before any
			// RPC-driven change.
			if (onSpawnObject != null) {
				onSpawnObject(spawnObject);
			}
			
			if (!string.IsNullOrEmpty(rpcCall)) {
				spawnObject.networkView.RPC(rpcCall, rpcMode, rpcArgs);
			}
			break;
		}
	}
	
	public void SpawnAll(string resourceName, Vector3 position, SpawnGameObjectHandler onSpawnObject)
	{
		SpawnAll(resourceName, position, Quaternion.identity, onSpawnObject, string.Empty, RPCMode.All);
	}

	public void SpawnAll(string resourceName, Vector3 position, SpawnGameObjectHandler onSpawnObject, string rpcCall, RPCMode rpcMode, params object[] rpcArgs)
	{
		SpawnAll(resourceName, position, Quaternion.identity, onSpawnObject, rpcCall, rpcMode, rpcArgs);
	}
	
	/// <summary>
	/// Unlike Spawn, a connected client does not return early here; it takes the same network path
	/// as the host.
	/// </summary>
	public void SpawnAll(string resourceName, Vector3 position, Quaternion rotation, SpawnGameObjectHandler onSpawnObject, string rpcCall, RPCMode rpcMode, params object[] rpcArgs)
	{
		RefreshNetworkStatus();
		
		GameObject prefab;
		if (prefabs.ContainsKey(resourceName)) {
			prefab = prefabs[resourceName];
		} else {
			Preload(resourceName);
			prefab = prefabs[resourceName];
		}
		
		switch (_instantiationPath) {
		case InstantiationPathType.LocalOnly:
			GameObject spawnObject = Instantiate(prefab, position, rotation) as GameObject;
			if (onSpawnObject != null) {
				onSpawnObject(spawnObject);
			}
			break;
		case InstantiationPathType.NetworkHost:
		case InstantiationPathType.NetworkClient:
			spawnObject = Network.Instantiate(prefab, position, rotation, 0) as GameObject;
			if (onSpawnObject != null) {
				onSpawnObject(spawnObject);
			}
			
			if (!string.IsNullOrEmpty(rpcCall)) {
				spawnObject.networkView.RPC(rpcCall, rpcMode, rpcArgs);
			}
			break;
		}
	}

	public void SpawnLocal(string resourceName, Vector3 position, Quaternion rotation, SpawnGameObjectHandler onSpawnObject)
	{
		// No RefreshNetworkStatus and no role switch, so this always makes a non-networked copy,
		// even on a host or client.
		GameObject prefab;
		if (prefabs.ContainsKey(resourceName)) {
			prefab = prefabs[resourceName];
		} else {
			Preload(resourceName);
			prefab = prefabs[resourceName];
		}

		GameObject spawnObject = Instantiate(prefab, position, rotation) as GameObject;
		if (onSpawnObject != null) {
			onSpawnObject(spawnObject);
		}
	}

	#endregion
}
