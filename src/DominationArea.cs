/*
 * A capture zone that one player takes by standing in it alone. FixedUpdate clears the occupant
 * list each physics step and OnTriggerStay refills it, so Update sees who was inside during the
 * last step. Update runs a four-state machine. Neutral makes a lone occupant the Owner.
 * BeingCaptured fills captureTime up to timeToCapture. Captured raises OnAreaAwardPoints about
 * once a second. Neutralising drains captureTime while others are present until the area falls
 * back to Neutral.
 */
using System.Collections.Generic;
using UnityEngine;

public class DominationArea : MonoBehaviour
{
    public enum State
    {
        Neutral,
        BeingCaptured,
        Captured,
        Neutralising
    }

    public delegate void OnAreaAwardPointsHandler(Player player);

    [SerializeField]
    private UIProgressBar progressBar;

    [SerializeField]
    private SpriteRenderer spriteRenderer;

    [SerializeField]
    private float captureTime;
    private float timeUntilPoints;

    [SerializeField]
    private List<PlayerCharacter> playerInArea = new List<PlayerCharacter>();
    [SerializeField]
    private float timeToCapture = 3f;

    [SerializeField]
    private State currentState;

    public event OnAreaAwardPointsHandler OnAreaAwardPoints;

    public float CapturePercentage
    {
        get
        {
            // captureTime is clamped to timeToCapture, so the ratio tops out at 1; with
            // timeToCapture 3 and 1.5 s held, it reads 0.5.
            return captureTime / timeToCapture;
        }
    }

    private PlayerCharacter _owner;
    public PlayerCharacter Owner
    {
        get { return _owner; }
        private set
        {
            _owner = value;
            progressBar.gameObject.SetActive(_owner != null);

            progressBar.SetProgress(0f);

            if (_owner)
            {
                // The sprite key is the owner's character handle followed by "_Avatar".
                this.spriteRenderer.sprite = ManualSingleton<SpriteManager>.Instance.GetSprite(_owner.Player.CharacterDefinition.Handle + "_Avatar");
            }
        }
    }

    private void OnTriggerStay(Collider other)
    {
        if (other.gameObject.CompareTag("Player"))
        {
            PlayerCharacter playerCharacter = other.GetComponent<PlayerCharacter>();

            // OnTriggerStay fires repeatedly, so the Contains check keeps each player in the list
            // once.
            if (playerCharacter && !playerInArea.Contains(playerCharacter))
            {
                playerInArea.Add(playerCharacter);
            }
        }
    }

    void Update()
    {
        progressBar.Progress = CapturePercentage;

        switch (currentState)
        {
            case State.Neutral:
                // Two or more players at once keep the area neutral, so nobody starts capturing.
                if (playerInArea.Count == 1)
                {
                    Owner = playerInArea[0];
                    currentState = State.BeingCaptured;
                }
                break;

            case State.BeingCaptured:
                // If the owner dies or leaves, progress resets to zero; a second player in the
                // area only pauses the timer.
                if (Owner && Owner.HasHealth && playerInArea.Contains(Owner))
                {
                    if (playerInArea.Count == 1)
                    {
                        captureTime += Time.deltaTime;

                        if (captureTime >= timeToCapture)
                        {
                            captureTime = timeToCapture;
                            currentState = State.Captured;
                        }
                    }
                }
                else
                {
                    captureTime = 0;
                    Owner = null;
                    currentState = State.Neutral;
                }
                break;
            case State.Captured:
                if (Owner)
                {
                    // && binds tighter than ||, so points keep flowing while the area is empty or
                    // holds only the owner; any other occupant starts neutralising.
                    if (playerInArea.Count == 1 && playerInArea[0] == Owner || playerInArea.Count == 0)
                    {
                        timeUntilPoints += Time.deltaTime;

                        // The remainder carries over: 0.95 plus a 0.1 s frame gives 1.05, one
                        // award, and 0.05 left.
                        if (timeUntilPoints > 1)
                        {
                            timeUntilPoints -= 1;

                            if (OnAreaAwardPoints != null)
                                OnAreaAwardPoints(Owner.Player);
                        }
                    }
                    else
                    {
                        timeUntilPoints = 0f;
                        currentState = State.Neutralising;
                    }
                }
                else
                {
                    Debug.Log("No Owner in Capture State");
                }
                break;

            case State.Neutralising:
                if (Owner)
                {
                    // There is only one player in the area, see if it is the owner
                    if (playerInArea.Count == 1 && playerInArea[0] == Owner)
                    {
                        // The owner back alone resumes BeingCaptured from the remaining
                        // captureTime, so it refills rather than restarting.
                        currentState = State.BeingCaptured;
                    }
                    else
                    {
                        // The drain runs whether the area is empty or contested; from full it
                        // takes timeToCapture seconds to reach Neutral.
                        captureTime -= Time.deltaTime;

                        if (captureTime <= 0)
                        {
                            captureTime = 0;

                            Owner = null;
                            currentState = State.Neutral;
                        }
                    }

                }
                else
                {
                    Debug.Log("No Owner in Neutralising State");
                }
                break;
        }
    }

    void FixedUpdate()
    {
        // Because the list is cleared each step, a player who leaves drops out without any
        // trigger-exit handler.
        playerInArea.Clear();
    }
}
