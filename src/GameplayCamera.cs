/*
 * Moves the gameplay camera to frame every tracked character. Each LateUpdate lerps from
 * _startPosition to _endPosition and counts down to the next retarget. A retarget takes the
 * bounding box of characters not in respawn and derives a zoom distance from its size. It shifts
 * the target for the camera's pitch, then clamps it so the view never reaches past the area seen
 * from the starting position. A character near or beyond a frustum plane shortens the retarget
 * interval. A zoom at or beyond the starting distance sends the camera back to its starting frame.
 */
using Ralritor;
using UnityEngine;

public class GameplayCamera : MonoBehaviour
{
    private CharacterController[] _players;

    public CameraSettings _cameraSettings;

    /// <summary>
    /// Starting position; the negation of its z is the farthest zoom distance before the camera
    /// returns to this frame.
    /// </summary>
    [SerializeField] private Vector3 _cameraFrame;

    /// <summary>
    /// World points under the bottom-left and top-right viewport corners at a depth equal to the
    /// camera's starting z, negated. They form the limits the view may not cross.
    /// </summary>
    private Vector3 _blProjection;
    private Vector3 _trProjection;

    /// <summary>
    /// Seconds until the next retarget; it is shortened when a character nears the screen edge.
    /// </summary>
    private float _timeTillUpdatePos;

    private float _tweenTime;
    private float _timeInTween;
    private Vector3 _startPosition;
    private Vector3 _endPosition;

    private void Start()
    {
        this._cameraSettings = ManualSingleton<Config>.Instance.CameraSettings;

        this._cameraFrame = this.transform.position;

        this._blProjection = this.camera.ViewportToWorldPoint(new Vector3(0, 0, -this.camera.transform.position.z));
        this._trProjection = this.camera.ViewportToWorldPoint(new Vector3(1, 1, -this.camera.transform.position.z));

        this._tweenTime = this._cameraSettings.CameraUpdatPositionTime;
        this._timeInTween = 0;

        this._startPosition = this.transform.position;
        this._endPosition = this.transform.position;

        // Stays disabled when no PlayerManager exists; enableCamera can switch it on later.
        this.enabled = ManualSingleton<PlayerManager>.Exists();
        FindAllPlayersForCamera();
    }

    private void FindAllPlayersForCamera()
    {
        this._players = GameObject.FindObjectsOfType<CharacterController>();
    }

    private void LateUpdate()
    {
        // Lerp clamps the fraction at 1, so once the tween ends the camera rests at _endPosition.
        this.transform.position = Vector3.Lerp(_startPosition, _endPosition, _timeInTween / _tweenTime);
        this._timeInTween += Time.deltaTime;

        // Rescans the scene when the tracked count differs from the gameplay manager's character
        // count.
        if (_players.Length != ManualSingleton<GameplayManager>.Instance.PlayerCharacters.Length)
        {
            this.FindAllPlayersForCamera();
        }
        
        this._timeTillUpdatePos -= Time.deltaTime;

        // Start values of +-100 assume players stay within that range; with nobody tracked, min
        // stays above max and the camera holds its position.
        float minX = 100;
        float maxX = -100;

        float minY = 100;
        float maxY = -100;

        float camTime = _cameraSettings.CameraUpdatPositionTime;

        Plane[] viewFrustumPlanes = GeometryUtility.CalculateFrustumPlanes(this.camera);

        // A character counts as out of bounds when it lies within MinDistanceToScreenEdge of a
        // plane or behind it; any such character shortens both this move's tween time and the
        // remaining wait.
        foreach (Plane plane in viewFrustumPlanes)
        {
            for (int i = 0; i < this._players.Length; i++)
            {
                if (plane.GetDistanceToPoint(_players[i].transform.position) <= _cameraSettings.MinDistanceToScreenEdge || 
                    plane.GetSide(_players[i].transform.position) == false)
                {
                    camTime = _cameraSettings.CameraUpdateOutOfBoundsTime;

                    if (this._timeTillUpdatePos > _cameraSettings.CameraUpdateOutOfBoundsTime)
                    {
                        this._timeTillUpdatePos = _cameraSettings.CameraUpdateOutOfBoundsTime;
                    }
                }
            }
        }

        for (int i = 0; i < this._players.Length; i++)
        {
            if(!this._players[i].GetComponent<PlayerCharacter>().InRespawn)
            {
                #region PlayerTracking

                if (this._players[i].transform.position.x < minX)
                {
                    minX = this._players[i].transform.position.x;
                }
                if (this._players[i].transform.position.x > maxX)
                {
                    maxX = this._players[i].transform.position.x;
                }

                if (this._players[i].transform.position.y < minY)
                {
                    minY = this._players[i].transform.position.y;
                }
                if (this._players[i].transform.position.y > maxY)
                {
                    maxY = this._players[i].transform.position.y;
                }

                #endregion
            }
        }

        // Also requires at least one tracked character, because minX only drops to maxX or below
        // once a position is recorded.
        if (this._timeTillUpdatePos <= 0 && minX <= maxX)
        {
            #region MoveCamera

            float distanceX = maxX - minX;
            float distanceY = maxY - minY;
            float distance = Mathf.Sqrt(Mathf.Pow(distanceX, 2) + Mathf.Pow(distanceY, 2));

            // Weights each axis buffer by that axis's share of the diagonal. Example: spread 3 by
            // 4 gives a diagonal of 5; with buffers 2 and 1 that is 2 times 0.6 plus 1 times 0.8,
            // or 2.0, so the zoom is 2.0 times 5 = 10 before the MinZoom floor.
            float combinedBuff = _cameraSettings.CameraZoomBufferX * distanceX / distance + 
                                 _cameraSettings.CameraZoomBufferY * distanceY / distance;

            float combinedRes = combinedBuff * Mathf.Sqrt(Mathf.Pow(distanceX, 2) + Mathf.Pow(distanceY, 2));

            combinedRes = Mathf.Max(combinedRes, _cameraSettings.MinZoom);

            Vector3 endPosition = Vector3.zero;

            int playersInGame = 0;

            foreach (var playerCharacter in ManualSingleton<GameplayManager>.Instance.PlayerCharacters)
            {
                if (!playerCharacter.InRespawn)
                {
                    playersInGame++;
                }
            }

            // With exactly one character in play, the fixed single player zoom replaces the
            // computed one.
            if (playersInGame == 1)
            {
                combinedRes = _cameraSettings.SinglePlayerZoom;
            }

            // Only a zoom closer than the starting frame moves the camera to the players'
            // midpoint.
            if (combinedRes < -_cameraFrame.z)
            {
                endPosition = new Vector3((maxX + minX) * 0.5f, (maxY + minY) * 0.5f, -combinedRes);

                float rotationX = 0.01745329f * this.transform.rotation.eulerAngles.x;

                // 0.01745329 converts degrees to radians; the pitch tangent times the distance,
                // plus 1, raises the target. Example: 10 degrees at zoom 20 gives about 3.53 plus
                // 1.
                float cameraOffset = Mathf.Tan(rotationX) * combinedRes + 1;

                endPosition.y += cameraOffset;


                Vector3 oldPosition = this.camera.transform.position;

                // The camera is placed at the target for a moment so its view corners can be
                // measured, then restored at the end of this block.
                this.camera.transform.position = endPosition;

                Vector3 blProjection = this.camera.ViewportToWorldPoint(new Vector3(0, 0, -this.camera.transform.position.z));
                // Pushes the target back inside the starting limits. Example: a start bottom edge
                // at y -10 and a new one at -12 moves the target up by 2.
                if (blProjection.y < this._blProjection.y)
                {
                    endPosition.y += (this._blProjection.y - blProjection.y);
                }
                if (blProjection.x < this._blProjection.x)
                {
                    endPosition.x += (this._blProjection.x - blProjection.x);
                }

                Vector3 trProjection = this.camera.ViewportToWorldPoint(new Vector3(1, 1, -this.camera.transform.position.z));
                if (trProjection.y > this._trProjection.y)
                {
                    endPosition.y += (this._trProjection.y - trProjection.y);
                }
                if (trProjection.x > this._trProjection.x)
                {
                    endPosition.x += (this._trProjection.x - trProjection.x);
                }

                this.transform.position = oldPosition;
            }
            else
            {
                endPosition = this._cameraFrame;
            }

            // The next tween starts from the current position, so a retarget in the middle of a
            // move continues smoothly.
            _startPosition = this.transform.position;
            _endPosition = endPosition;

            _timeInTween = 0;
            _tweenTime = camTime;

            this._timeTillUpdatePos = camTime;

            #endregion
        }
    }

    /// <summary>
    /// Stops following players once the connection to the server is lost.
    /// </summary>
    void OnDisconnectedFromServer()
    {
        this.enabled = false;
    }
    
    public void enableCamera()
    {
        // Rescans for characters before enabling, so LateUpdate starts with a current list.
        FindAllPlayersForCamera();
        this.enabled = true;
    }
}
