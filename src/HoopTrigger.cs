/*
 * Relays trigger entries on this collider to the Hoop set in Parent.
 */
using UnityEngine;

public class HoopTrigger : MonoBehaviour
{
    public Hoop Parent;

    private void OnTriggerEnter(Collider other)
    {
        Parent.OnTriggerEnter(other);
    }
}
