/*
 * Root component of a loaded level scene. It exposes spawn point groups, each a Transform whose
 * children are the points, and during Awake it collects the child LevelLighting and LevelEntity
 * components. On Start it passes itself to the GameplayManager's InitialiseManager coroutine.
 * Initialise forwards to every collected entity, and FadingPlatform, for example, starts its cycle
 * from that call. The unique spawn pickers draw child points at random without replacement.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Level : MonoBehaviour
{
    #region WorldEntities

    [SerializeField]
    private GameplayCamera _camera;
    private LevelLighting _lighting;

    public LevelLighting Lighting { get { return _lighting; } }

    #endregion

    #region Respawn Locations

    [SerializeField]
    private Transform _roundObjectStorage;
    public Transform RoundObjectStorage { get { return _roundObjectStorage; } }

    [SerializeField]
    private Transform _playerSpawns;
    public Transform PlayerSpawns { get { return _playerSpawns; } }

    [SerializeField]
    private Transform _itemSpawns;
    public Transform ItemSpawns { get { return _itemSpawns; } }

    [SerializeField]
    private Transform _hillSpawns;
    public Transform HillSpawns { get { return _hillSpawns; } }

    [SerializeField]
    private Transform _coinSpawns;
    public Transform CoinSpawns { get { return _coinSpawns; } }

    [SerializeField]
    private Transform _oddballSpawns;
    public Transform OddballSpawns { get { return _oddballSpawns; } }

    [SerializeField]
    private Transform _hoopSpawns;
    public Transform HoopSpawns { get { return _hoopSpawns; } }

    [SerializeField]
    private Transform[] _raceCheckpointSpawns;
    public Transform[] RaceCheckpointSpawns { get { return _raceCheckpointSpawns; } }
    
    [SerializeField]
    private Transform _dominationSpawns;
    public Transform DominationSpawns { get { return _dominationSpawns; } }

    #endregion


    private LevelEntity[] _levelEntities;

    /// <summary>
    /// Returns every child of the hoop spawn group, in child order.
    /// </summary>
    public Transform[] GetAllHoopSpawns()
    {
        List<Transform> hoopSpawns = new List<Transform>();

        for (int i = 0; i < _hoopSpawns.childCount; ++i)
        {
            hoopSpawns.Add(_hoopSpawns.GetChild(i));
        }

        return hoopSpawns.ToArray();
    }

    /// <summary>
    /// Returns n different player spawn points in random order. n must not exceed the child count;
    /// otherwise the emptied list is indexed and throws. Example: four children and n = 2 yields
    /// two distinct points.
    /// </summary>
    public Transform[] GetUniquePlayerSpawns(int n)
    {
        List<Transform> availableSpawns = new List<Transform>();

        Transform[] spawns = new Transform[n];

        for (int i = 0; i < _playerSpawns.childCount; ++i)
        {
            availableSpawns.Add(_playerSpawns.GetChild(i));
        }

        for (int i = 0; i < spawns.Length; ++i)
        {
            // Random.Range with ints excludes the upper bound, so the index is always valid while
            // points remain.
            int index = UnityEngine.Random.Range(0, availableSpawns.Count);
            spawns[i] = availableSpawns[index];
            availableSpawns.RemoveAt(index);
        }

        return spawns;
    }

    /// <summary>
    /// Uses the same draw without replacement as GetUniquePlayerSpawns, over the domination spawn
    /// group, with the same limit on n.
    /// </summary>
    public Transform[] GetUniqueDominationSpawns(int n)
    {
        List<Transform> availableSpawns = new List<Transform>();

        Transform[] spawns = new Transform[n];

        for (int i = 0; i < _dominationSpawns.childCount; ++i)
        {
            availableSpawns.Add(_dominationSpawns.GetChild(i));
        }

        for (int i = 0; i < spawns.Length; ++i)
        {
            int index = UnityEngine.Random.Range(0, availableSpawns.Count);
            spawns[i] = availableSpawns[index];
            availableSpawns.RemoveAt(index);
        }

        return spawns;
    }

    private void Awake()
    {
        this._lighting = this.GetComponentInChildren<LevelLighting>();

        // Collected once here, so only entities present and active at Awake are later initialised.
        this._levelEntities = this.GetComponentsInChildren<LevelEntity>();
    }

    private void Start()
    {
        // The gameplay manager's setup runs as a coroutine owned by this level object.
        StartCoroutine(ManualSingleton<GameplayManager>.Instance.InitialiseManager(this));
    }

    public void Initialise()
    {
        if (this._levelEntities != null)
        {
            foreach (LevelEntity levelEntity in this._levelEntities)
            {
                // Each entity's setup runs here rather than in its own Start, so it begins only
                // once Initialise is called.
                levelEntity.Initialise();
            }
        }
    }
    
    public void enableCamera()
    {
        // Forwards to the scene's gameplay camera, which rescans for characters and turns itself
        // on.
        _camera.enableCamera();
    }
}
