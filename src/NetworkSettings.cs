/*
 * Serializable values for lobby search, interpolation, extrapolation and send rate, read through
 * Config.NetworkSettings.
 */
using UnityEngine;

[System.Serializable]
public class NetworkSettings
{
	public float lobbySearchTime = 15f;

	public float forcedInterpolationDelay = 0.075f;
	public float maxExtrapolationTime = 0.1f;
	public float packetsSendPersecond = 20f;
}
