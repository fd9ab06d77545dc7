/*
 * Serializable holder for camera zoom limits, zoom buffers and timing values, read through
 * Config.CameraSettings.
 */
using UnityEngine;

[System.Serializable]
public class CameraSettings
{
	public float MinZoom = 15f;
	public float SinglePlayerZoom = 25f;

	public float CameraZoomBufferX = 2.25f;
	public float CameraZoomBufferY = 3f;

	public float CameraUpdatPositionTime = 0.7f;
	public float MinDistanceToScreenEdge = 2f;

	public float CameraUpdateOutOfBoundsTime = 0.3f;
}
