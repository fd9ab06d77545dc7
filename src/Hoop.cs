/*
 * A goal that raises OnBallPassedThrough for any loose Ball entering it. OnTriggerEnter is public
 * so HoopTrigger can forward hits on child colliders.
 */
using UnityEngine;

public class Hoop : MonoBehaviour
{
    public delegate void OnBallPassedThroughHandler(Ball ball);
    public event OnBallPassedThroughHandler OnBallPassedThrough;

    public void OnTriggerEnter(Collider other)
    {
        Ball ball = other.gameObject.GetComponent<Ball>();

        // A ball still in a holder's hand doesn't count.
        if (ball != null && ball.Holder == null)
        {
            if (this.OnBallPassedThrough != null)
            {
                this.OnBallPassedThrough(ball);
            }
        }
    }

    [RPC]
    public void SetupHoop(Vector3 position)
    {
        this.transform.parent = ManualSingleton<GameplayManager>.Instance.RoundObjectStorage;
        this.transform.position = position;
    }
}
