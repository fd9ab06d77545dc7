/*
 * Sets its label to the localised form of the given credits text.
 */
using UnityEngine;
using JsonFx.Json;
using Ralritor;

public class CreditText : MonoBehaviour
{
    [SerializeField]
    private UILabel _text;

    public void SetLabel(string text)
    {
        _text.Text = Localisation.LocalisedText(text);
    }
}
