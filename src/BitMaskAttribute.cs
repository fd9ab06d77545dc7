using UnityEngine;

/// <summary>
/// Marks a flags enum field so the inspector edits it as a bit mask.
/// </summary>
public class BitMaskAttribute : PropertyAttribute
{
}
