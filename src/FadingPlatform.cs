/*
 * Cycles a platform through opaque, fading-out, transparent and fading-in phases forever, each
 * phase coroutine starting the next one when it finishes. Initialise waits the configured offset,
 * resets the colliders, then enters the cycle at the serialized start state. While transparent the
 * solid collider is off and a trigger volume counts overlapping objects in _occlusionCount. Fading
 * in holds until that count is zero before turning collisions back on. The fades drive the alpha
 * of the renderer's material colour.
 */
using UnityEngine;
using System.Collections;

public class FadingPlatform : LevelEntity
{
    private enum State
    {
        FadingIn,
        FadingOut,
        On,
        Off
    }

    /// <summary>
    /// Collision Volume
    /// </summary>
    [SerializeField]
    private BoxCollider _mainCollider;

    /// <summary>
    /// Trigger Volume to test for is the platform being occluded
    /// </summary>
    [SerializeField]
    private BoxCollider _testTrigger;

    [SerializeField]
    private MeshRenderer _renderer;

    [SerializeField]
    float _offset; 

    [SerializeField]
    private float _fadeInTime = 3f;

    [SerializeField]
    private float _fadeOutTime = 3f;

    [SerializeField]
    private float _transparentDuration = 3f;

    [SerializeField]
    private float _opaqueDuration = 3f;

    [SerializeField]
    private State _currentState = State.On;

    /// <summary>
    /// Raised and lowered by the trigger callbacks below, so it counts objects inside the test
    /// trigger; it is reset to 0 whenever the trigger is switched off.
    /// </summary>
    [SerializeField]
    private int _occlusionCount = 0;

    private void OnTriggerEnter() 
    {
        _occlusionCount++;
    }

    private void OnTriggerExit() 
    {
        _occlusionCount--;
    }

    /// <summary>
    /// Called by the Levels after everything is loaded in
    /// </summary>
    public override void Initialise()
    {
        // Runs Begin as a coroutine, so the offset delay does not block the caller.
        StartCoroutine(Begin(_currentState, _offset));
    }

    private IEnumerator Begin(State startState, float delay)
    {
        yield return new WaitForSeconds(delay);

        // Reset collider states
        _occlusionCount = 0;
        _testTrigger.enabled = false;
        _mainCollider.enabled = true;

        // Dispatches to the phase held in the serialized field, passing that phase's configured
        // duration.
        switch(_currentState)
        {
            case State.On:
                StartCoroutine(BeginStateOn(_opaqueDuration));
                break;
            case State.Off:
                StartCoroutine(BeginStateOff(_transparentDuration));
                break;
            case State.FadingIn:
                StartCoroutine(BeginStateFadingIn(_fadeInTime));
                break;
            case State.FadingOut:
                StartCoroutine(BeginStateFadingOut(_fadeOutTime));
                break;
        }
    }

    private IEnumerator BeginStateOn(float stateDuration)
    {
        _currentState = State.On;
        yield return new WaitForSeconds(stateDuration);
        StartCoroutine(BeginStateFadingOut(_fadeOutTime));
    }

    private IEnumerator BeginStateFadingOut(float stateDuration)
    {
        _currentState = State.FadingOut;

        // Inverse duration turns elapsed time into a 0..1 fraction; the zero guard avoids division
        // by zero, and with a duration of 0 the loop below does not run. Example: duration 3,
        // timer 1.5 gives 0.5, so alpha is 0.5.
        float durationInv = 1f / ((stateDuration!=0)? stateDuration : 1);
        float timer       = 0f;

        Color colour = renderer.material.color;

        while(timer < stateDuration)
        {
            colour.a = Mathf.Lerp(1f, 0f, timer * durationInv);
            renderer.material.color = colour;

            timer += Time.deltaTime;

            yield return null;
        }

        StartCoroutine(BeginStateOff(_transparentDuration));
    }

    private IEnumerator BeginStateOff(float stateDuration)
    {
        _currentState = State.Off;

        // Objects can pass through while transparent, and the trigger starts counting what sits in
        // the platform's space.
        _testTrigger.enabled = true;
        _mainCollider.enabled = false;

        yield return new WaitForSeconds(stateDuration);
        StartCoroutine(BeginStateFadingIn(_fadeInTime));
    }

    private IEnumerator BeginStateFadingIn(float stateDuration)
    {
        _currentState = State.FadingIn;

        // If the trigger box is occluded, then wait
        while(_occlusionCount > 0)
        {
            yield return null;
        }

        // Zeroed because the trigger is switched off next and would otherwise keep a stale count
        // into the next Off phase.
        _occlusionCount = 0;

        // Enable collisions
        _testTrigger.enabled = false;
        _mainCollider.enabled = true;

        // Do fade thing
        float durationInv = 1f / ((stateDuration!=0)? stateDuration : 1);
        float timer       = 0f;

        Color colour = renderer.material.color;

        while(timer < stateDuration)
        {
            colour.a = Mathf.Lerp(0f, 1f, timer * durationInv);
            renderer.material.color = colour;

            timer += Time.deltaTime;

            yield return null;
        }

        // Closes the loop: On leads to FadingOut, then Off, then FadingIn again.
        StartCoroutine(BeginStateOn(_opaqueDuration));
    }
}
