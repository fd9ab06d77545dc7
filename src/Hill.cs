/*
 * A scoring zone that pays each living player inside it once per awardRate seconds. Trigger enter
 * and exit add and remove players from playerTimes. LateUpdate advances each player's own timer,
 * drops those without health, and raises OnPointsCaptured whenever a timer passes awardRate.
 */
using System.Collections.Generic;
using UnityEngine;

public class Hill : MonoBehaviour {
    public delegate void OnPointsCapturedHandler(Player player);
    public event OnPointsCapturedHandler OnPointsCaptured;

    [SerializeField]
    private Transform view;

    [SerializeField]
    private float awardRate = 1f;

    private Dictionary<PlayerCharacter, float> playerTimes = new Dictionary<PlayerCharacter, float>();

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            PlayerCharacter pc = other.GetComponent<PlayerCharacter>();

            if (pc != null)
            {
                // Add throws ArgumentException if the character is already a key.
                playerTimes.Add(pc, 0);
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            PlayerCharacter pc = other.GetComponent<PlayerCharacter>();
            if (pc != null )
            {
                playerTimes.Remove(pc);
            }
        }
    }

    private void LateUpdate()
    {
        // The keys are copied first because the loop removes and assigns entries, which would
        // break enumeration over the dictionary itself.
        PlayerCharacter[] keys = new PlayerCharacter[playerTimes.Keys.Count];
        playerTimes.Keys.CopyTo(keys, 0);

        foreach (PlayerCharacter pc in keys)
        {
            if (!pc.HasHealth)
            {
                playerTimes.Remove(pc);
            }
            else
            {
                float val = playerTimes[pc] + Time.deltaTime;
                // With awardRate 1, 0.98 plus a 0.03 frame is 1.01, giving one award with 0.01
                // carried; there is at most one award per frame.
                if (val > awardRate)
                {
                    if (OnPointsCaptured != null)
                    {
                        OnPointsCaptured(pc.Player);
                    }
                    val -= awardRate;
                }

                playerTimes[pc] = val;
            }
        }
    }

    [RPC]
    private void ParentToStorage()
    {
        Vector3 position = this.transform.position;
        this.transform.parent = ManualSingleton<GameplayManager>.Instance.RoundObjectStorage;
        this.transform.position = position;
    }

    [RPC]
    void SetPositionOfArea(Vector3 position)
    {
        this.transform.position = position;
    }
}
