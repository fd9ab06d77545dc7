/*
 * Base for level objects whose setup waits until Level calls Initialise.
 */
using UnityEngine;

public class LevelEntity : MonoBehaviour
{
    public virtual void Initialise()
    {

    }
}
