/*
 * Reads the credits text resource into an ordered list of heading entries, then shows them in an
 * endless loop. Start parses the file and launches displayCredits, which runs displayCredit once
 * per entry. displayCredit spawns prefabs at the start point, tweens them to the end point,
 * destroys them when the tween ends and advances the shared _index. Update runs alongside and
 * leaves the screen on OK or Cancel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using JsonFx.Json;
using Ralritor;

public class CreditLogic : MonoBehaviour
{
    private int _index;

    /// <summary>
    /// One entry per non-empty line: the key is the text before the first colon, and the values are
    /// the remaining colon-separated parts, in file order.
    /// </summary>
    private List<KeyValuePair<string, List<string>>> _creditStrings;

    [SerializeField]
    private Transform _startPosition;
    [SerializeField]
    private Transform _endPosition;

    [SerializeField]
    private float _tweenSpeed = 7.5f;

    [SerializeField]
    private float _timeBetweenCredits = 2.5f;

    [SerializeField]
    private float _timeBetweenNames = 0.75f;

    [SerializeField]
    private float _timeBetweenPictures = 2.5f;

    [SerializeField]
    private float _loopTime = 5f;

	// Use this for initialization
	void Start ()
    {
        TextAsset textCredits = Resources.Load("credits", typeof(TextAsset)) as TextAsset;

        // Splitting on both characters with empty entries removed means CRLF line endings and
        // blank lines add no entries.
        char[] separator = new char[] { '\n', '\r' };
        string[] txtParts = textCredits.text.Split(separator, System.StringSplitOptions.RemoveEmptyEntries);

        _creditStrings = new List<KeyValuePair<string, List<string>>>();

        for (int i = 0; i < txtParts.Length; ++i)
        {
            separator = new char[] { ':' };
            // For example "Code:X:Y" gives key "Code" and values X and Y; empty parts are dropped,
            // so a line with no colon has no values.
            string[] subTxtParts = txtParts[i].Split(separator, System.StringSplitOptions.RemoveEmptyEntries);
            List<string> values = new List<string>();

            for (int j = 1; j < subTxtParts.Length; ++j)
            {
                values.Add(subTxtParts[j]);
            }
            
            _creditStrings.Add(new KeyValuePair<string, List<string>>(subTxtParts[0], values));
        }

        StartCoroutine(displayCredits());
	}

    private IEnumerator displayCredits()
    {
        while (enabled)
        {
            // Waits until the whole entry, including its name gaps, has been spawned before
            // pausing.
            yield return StartCoroutine(displayCredit());

            // displayCredit has already advanced _index, so this compares the next entry; after
            // the last one the index wraps to 0 and the longer _loopTime pause is used.
            if (_index < _creditStrings.Count)
            {
                yield return new WaitForSeconds(_timeBetweenCredits);
            }
            else
            {
                _index = 0;
                yield return new WaitForSeconds(_loopTime);
            }
        }
    }

    private IEnumerator displayCredit()
    {
        GameObject go = null;

        List<string> vals = _creditStrings[_index].Value;

        switch (_creditStrings[_index].Key)
        {
            // Only the first value is used, as a Sprite resource path.
            case "Art":
                go = Instantiate(Resources.Load("CreditPicture")) as GameObject;
                go.transform.position = _startPosition.position;
                go.GetComponent<CreditPicture>().SetSprite(vals[0]);
                LeanTween.move(go, _endPosition.position, _tweenSpeed);
                // The destroy delay equals the tween time, so the object is removed as it reaches
                // the end point.
                Destroy(go, _tweenSpeed);
                yield return new WaitForSeconds(_timeBetweenPictures);
                break;
            default:
                go = Instantiate(Resources.Load("CreditText")) as GameObject;
                go.transform.position = _startPosition.position;
                go.GetComponent<CreditText>().SetLabel(Localisation.LocalisedText(_creditStrings[_index].Key));
                LeanTween.move(go, _endPosition.position, _tweenSpeed);
                Destroy(go, _tweenSpeed);

                // Each name follows the previous one after _timeBetweenNames; with defaults, three
                // names appear 0.75, 1.5 and 2.25 seconds after the heading, and the next heading
                // 2.5 seconds after that.
                foreach (string val in vals)
                {
                    yield return new WaitForSeconds(_timeBetweenNames);

                    go = Instantiate(Resources.Load("CreditText")) as GameObject;
                    go.transform.position = _startPosition.position;
                    go.GetComponent<CreditText>().SetLabel(val);
                    LeanTween.move(go, _endPosition.position, _tweenSpeed);
                    Destroy(go, _tweenSpeed);
                }
                break;
        }

        ++_index;
    }

    // Update is called once per frame
    private void Update()
    {
        var devices = InControl.InputManager.Devices;
        // Every device is checked, so a press on any controller leaves the screen. The first press
        // found triggers "Back" once, even when two devices press in one frame.
        for (int i = 0; i < devices.Count; ++i)
        {
            if (ManualSingleton<Ralritor.InputManager>.Instance.GetButtonDown("OK", devices[i].SortOrder) ||
                ManualSingleton<Ralritor.InputManager>.Instance.GetButtonDown("Cancel", devices[i].SortOrder))
            {
                ManualSingleton<SoundManager>.Instance.Play("MenuForward", SoundManager.Channel.FX);
                ManualSingleton<GameStateManager>.Instance.StateMachine.TriggerEvent("Back");
                break;
            }
        }
    }
}
