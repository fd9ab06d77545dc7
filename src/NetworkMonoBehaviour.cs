/// <summary>
/// Network monobehaviour lets you write MonoBehaviour scripts that work
/// transparently both in single player mode and in multiplayer.

/// Subscripts override the Server, Client and All variants of the
/// MonoBehaviour messages, AwakeServer(), AwakeClient(), AwakeAll(),
/// StartServer(), StartClient() etc.
/// 
/// In single player mode and on the host the Server variants are called,
/// on a connected client the Client variants; the All variants always run.
/// </summary>
using UnityEngine;

public class NetworkMonoBehaviour : MonoBehaviour {
	
	/// <summary>
	/// Set once in Awake and read by every later message. It is never re-evaluated, so an object
	/// keeps the side it woke on even if connections change later.
	/// </summary>
	protected bool _server = true;

	void Awake() 
	{
		// The host, or a game with no open connections, takes the server path. For example, a
		// client linked to one host has isServer false and one connection, so it takes the client
		// path.
		if (Network.isServer || 
		    Network.connections == null || Network.connections.Length <= 0) {
			_server = true;
			AwakeServer();
		} else {
			_server = false;
			AwakeClient();
		}
		
		// The All variant always runs after the side-specific one, here and in each message below.
		AwakeAll();
	}

	void Start() 
	{
		if (_server) {
			StartServer();
		} else {
			StartClient();
		}

		StartAll();
	}
	
	void Update() 
	{
		if (_server) {
			UpdateServer();
		} else {
			UpdateClient();
		}

		UpdateAll();
	}
	
	void OnTriggerEnter(Collider other) 
	{
		if (_server) {
			OnTriggerEnterServer(other);
		} else {
			OnTriggerEnterClient(other);
		}

		OnTriggerEnterAll(other);
	}
	
	void OnTriggerStay(Collider other) 
	{
		if (_server) {
			OnTriggerStayServer(other);
		} else {
			OnTriggerStayClient(other);
		}
		
		OnTriggerStayAll(other);
	}
	
	void OnTriggerExit(Collider other) 
	{
		if (_server) {
			OnTriggerExitServer(other);
		} else {
			OnTriggerExitClient(other);
		}
		
		OnTriggerExitAll(other);
	}

	/// <summary>
	/// Collision messages dispatch the same way, using the side cached in Awake.
	/// </summary>
	void OnCollisionStay(Collision collision)
	{
		if (_server) {
			OnCollisionStayServer(collision);
		} else {
			OnCollisionStayClient(collision);
		}
		
		OnCollisionStayAll(collision);
	}
	
	void OnCollisionEnter(Collision collision)
	{
		if (_server) {
			OnCollisionEnterServer(collision);
		} else {
			OnCollisionEnterClient(collision);
		}
		
		OnCollisionEnterAll(collision);
	}

	public void DestroyGameobject() 
	{
		// On the host the object is removed for every peer through Network.Destroy, and with no
		// connections it is destroyed locally. A connected client fails both tests and does
		// nothing.
		if (Network.isServer) {
			Network.Destroy(gameObject);
		} else if (Network.connections == null || Network.connections.Length <= 0) {
			GameObject.Destroy(gameObject);
		}
	}

	#region template class methods to be overwritten
	/// <summary>
	/// Empty defaults, so a subclass overrides only the variants it needs.
	/// </summary>
	protected virtual void AwakeServer() {}
	protected virtual void AwakeClient() {}
	protected virtual void AwakeAll() {}
	
	protected virtual void StartServer() {}
	protected virtual void StartClient() {}
	protected virtual void StartAll() {}
	
	protected virtual void UpdateServer() {}
	protected virtual void UpdateClient() {}
	protected virtual void UpdateAll() {}

	protected virtual void OnTriggerEnterServer(Collider other) {}
	protected virtual void OnTriggerEnterClient(Collider other) {}
	protected virtual void OnTriggerEnterAll(Collider other) {}

	protected virtual void OnTriggerStayServer(Collider other) {}
	protected virtual void OnTriggerStayClient(Collider other) {}
	protected virtual void OnTriggerStayAll(Collider other) {}

	protected virtual void OnTriggerExitServer(Collider other) {}
	protected virtual void OnTriggerExitClient(Collider other) {}
	protected virtual void OnTriggerExitAll(Collider other) {}

	protected virtual void OnCollisionEnterServer(Collision collision) {}
	protected virtual void OnCollisionEnterClient(Collision collision) {}
	protected virtual void OnCollisionEnterAll(Collision collision) {}

	protected virtual void OnCollisionStayServer(Collision collision) {}
	protected virtual void OnCollisionStayClient(Collision collision) {}
	protected virtual void OnCollisionStayAll(Collision collision) {}
	#endregion
}
