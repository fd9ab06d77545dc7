/*
 * Holds the inspector-assigned rig references that an avatar exposes through read-only properties,
 * and can briefly swap the skinned mesh's material to make it flash. Flash runs only one coroutine
 * at a time, using _isProcessingFlash as a guard. The coroutine swaps the first material for the
 * second and then back. If the object is switched off mid-flash, OnDisable restores the swapped
 * material and clears the guard.
 */
using System.Collections;
using UnityEngine;

public class CharacterAvatar : MonoBehaviour 
{
    [SerializeField]
    private Animator _animator;

    [SerializeField]
    private Transform _mesh;

    [SerializeField]
    private Transform _hand;

    [SerializeField]
    private Transform _chest;

    [SerializeField]
    SkinnedMeshRenderer _skinnedMeshRenderer;

	public Animator Animator
    {
        get { return _animator; }
    }

    public Transform Mesh
    {
        get { return _mesh; }
    }

    public Transform HandTransform
    {
        get { return _hand; }
    }

    public Transform ChestTransform
    {
        get { return _chest; }
    }

    public SkinnedMeshRenderer MeshRenderer
    {
        get { return _skinnedMeshRenderer; }
    }

    private void Awake()
    {
        if (_skinnedMeshRenderer == null)
        {
            // gets the first SkinnedMeshRenderer attached to child gameobject
            _skinnedMeshRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
        }
    }

    private bool _isProcessingFlash;

    // The original material while the flash material is on, so it can be put back.
    private Material _cachedMaterial;

    /// <summary>
    /// Deactivating the object stops the flash coroutine, so a running flash is ended here.
    /// </summary>
    private void OnDisable()
    {
        StopAllCoroutines();
        if (_cachedMaterial != null)
        {
            MeshRenderer.material = _cachedMaterial;
            _cachedMaterial = null;
        }
        _isProcessingFlash = false;
    }

    public void Flash(float duration, float delay = 0)
    {
        // A call made while a flash is running is dropped, not queued or extended.
        if (!_isProcessingFlash)
        {
            StartCoroutine(flashSkinnedMesh(duration, delay));
        }
    }


    private IEnumerator flashSkinnedMesh(float duration, float delay)
    {
        _isProcessingFlash = true;

        // A second material slot is needed to flash with; without one, the delay is skipped too
        // and the guard clears at once.
        if (MeshRenderer != null && MeshRenderer.materials.Length > 1)
        {
            yield return new WaitForSeconds(delay);
            _cachedMaterial = MeshRenderer.material;
            // Puts the second slot's material into the first slot, so slots [skin, flash] show
            // [flash, flash] until restored.
            MeshRenderer.material = MeshRenderer.materials[1];
            yield return new WaitForSeconds(duration);
            MeshRenderer.material = _cachedMaterial;
            _cachedMaterial = null;
        }

        _isProcessingFlash = false;
    }
}
