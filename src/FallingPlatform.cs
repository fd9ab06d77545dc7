/*
 * Drops a platform when its trigger is entered, then respawns it. Start routes the
 * OnTriggerEnterAction callback here and disables the occlusion volume. FallAndFade waits, tweens
 * the platform down while fading it out, hides it, waits the respawn delay, and holds until
 * nothing overlaps the occlusion volume. It then restores the platform's position and fades it
 * back in. The entry trigger stays off for the whole sequence, so only one fall runs at a time.
 */
using UnityEngine;
using System;
using System.Collections;

public class FallingPlatform : MonoBehaviour 
{
	[SerializeField]
	GameObject _physicalPlatform;
	
    [SerializeField]
    private BoxCollider _occlusionCheck;
    
    [SerializeField]
    private OnTriggerEnterAction _triggerEnter;
	
	[SerializeField]
	private LeanTweenType _movementType = LeanTweenType.easeInBounce;
	
	[SerializeField]
	private float _fallAmount = 4f;
	
	[SerializeField]
	private float _duration = 2f;
	
	[SerializeField]
	private float _delay = 1f;
	
	[SerializeField]
    private float _respawnDelay = 5f;
    
    [SerializeField]
    private float _respawnFadeTime = 0.5f;
    
    [SerializeField]
    int _occlusionCount = 0;
    
    void Start()
    {
        _triggerEnter.Action = (Collider collider) => { OnTriggerEnterAction(collider); };
        _occlusionCheck.enabled = false;
    }
	private void OnTriggerEnterAction(Collider other)
	{
		// Disarms the trigger so repeated entries cannot start overlapping fall coroutines; it is
		// re-enabled at the end of FallAndFade.
		_triggerEnter.collider.enabled = false;
		StartCoroutine(FallAndFade());
    }

    private void OnTriggerEnter() 
    {
        _occlusionCount++;
    }

    private void OnTriggerExit() 
    {
        _occlusionCount--;
    }
	
	private IEnumerator FallAndFade()
	{
		yield return new WaitForSeconds(_delay);
		// Moves to a local Y of minus _fallAmount and fades to alpha 0 over the same duration, so
		// both finish together.
		var tween = LeanTween.moveLocalY(_physicalPlatform, -_fallAmount, _duration);
		tween.tweenType = _movementType;
		LeanTween.alpha(_physicalPlatform, 0, _duration);
		
		yield return new WaitForSeconds(_duration);
		
		_physicalPlatform.SetActive(false);
        
        // The occlusion volume only counts while the platform is hidden; the counter is zeroed
        // before enabling it so earlier trigger events are ignored.
        _occlusionCount = 0;
        _occlusionCheck.enabled = true;
        
		yield return new WaitForSeconds(_respawnDelay);

        while (_occlusionCount > 0)
        {
            yield return null;
        }
        
        // Undoes the fall tween, which left the platform at minus _fallAmount.
        _physicalPlatform.transform.SetLocalY(0f);
        _occlusionCount = 0;
        _occlusionCheck.enabled = false;
        
    	_physicalPlatform.SetActive(true);
		LeanTween.alpha(_physicalPlatform, 1, _respawnFadeTime);
        yield return new WaitForSeconds(_respawnFadeTime);
		
		// Re-arms the platform only after the respawn fade has completed.
		_triggerEnter.collider.enabled = true;
		
	}
}
