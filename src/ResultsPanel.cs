/*
 * Shows one player's result. ConfigurePanel, called once per player by the results screen, resets
 * and colours the panel, spawns the character avatar under a fixed anchor and starts a tally
 * sound. Update then fills the points bar and raises the shelf top in step with elapsed time,
 * capped at the player's score. Once the fill time has passed, it shows the final score and
 * triggers a win or lose animation. After that, Update waits for the current sound to finish and
 * restores the music channel volume.
 */
using System;
using UnityEngine;

public class ResultsPanel : MonoBehaviour
{
    [SerializeField]
    private GameObject _shelfTop;
    [SerializeField]
    private GameObject _shelfBase;
    [SerializeField]
    private GameObject _playerScore;
    [SerializeField]
    private TextMesh _scoreDisplay;
    [SerializeField]
    private UIProgressBar _pointsBar;
    [SerializeField]
    private GameObject _avatarPosition;

    [SerializeField]
    private TextMesh _playerNumber;
    [SerializeField]
    private TextMesh _playerName;

    /// <summary>
    /// The fraction of the bar shown at zero points. The remaining 0.8 scales with the score.
    /// </summary>
    private float _barStartConst = 0.2f;

    private Player _player;
    private Animator _avatarAnimator;
    private SoundEmitter _soundEmitter;

    private float _currentTime;
    private float _updateScoreRate;

    private int _score;
    private int _maxScore;
    private float _barIncreaseTime;
    /// <summary>
    /// True from ConfigurePanel until the fill time has elapsed. Afterwards Update only watches the
    /// sound.
    /// </summary>
    private bool _inUse;

    public void ConfigurePanel(Player player, int maxScore, float barIncreaseTime)
    {
        gameObject.SetActive(true);

        _player = player;
        _inUse = true;

        _score = player.Score;

        _maxScore = maxScore;
        _barIncreaseTime = barIncreaseTime;
        _shelfTop.SetActive(true);
        _shelfTop.transform.SetY(-6.4f);
        _playerScore.SetActive(true);
        _pointsBar.gameObject.SetActive(true);
        _scoreDisplay.text = " " + 0;

        _playerNumber.text = "P" + player.Number;
        _playerNumber.color = player.CharacterDefinition.Colour;

        _playerName.text = player.Name.ToUpper();

        _shelfBase.GetComponent<SpriteRenderer>().color = player.CharacterDefinition.Colour;
        _pointsBar.GetComponent<SpriteRenderer>().color = player.CharacterDefinition.Colour;
        _shelfTop.GetComponent<SpriteRenderer>().color = player.CharacterDefinition.Colour;

        // -2.2 is the shelf-top height at zero points, and Update raises it by up to 6.06 at the
        // top score.
        _shelfTop.transform.SetY(-2.2f);
        _pointsBar.Progress = _barStartConst;

        // The avatar arrives through a callback, and _avatarAnimator is only set once that
        // callback runs.
        PrefabFactory.Instance.SpawnLocal(player.CharacterDefinition.Handle + "Avatar", Vector3.zero, Quaternion.identity, delegate(GameObject go)
        { 
            go.transform.parent = _avatarPosition.transform;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;


            _avatarAnimator = go.GetComponent<Animator>();

            var children = go.GetComponentsInChildren<Transform>();

            // GetComponentsInChildren includes the root, so the whole avatar takes the anchor's
            // layer.
            for(var k = 0; k < children.Length; ++k)
            {
                var child = children[k];
                child.gameObject.layer = _avatarPosition.layer;
            }
        });

        _currentTime = 0f;
        // While the bar fills, the score text refreshes at most every 0.05 s.
        _updateScoreRate = 0.05f;
        _soundEmitter = SoundManager.Instance.Play("PointsTallyP" + player.Number.ToString());
    }

    void Update()
    {
        if (_inUse)
        {
            if(_barIncreaseTime > 0f)
            {
                // The rate is chosen so the top score is reached exactly at barIncreaseTime.
                // Example: a top score of 10 over 4 s adds 2.5 per second, so a player with 5
                // points stops at 2 s.
                float addSpeed = _maxScore / _barIncreaseTime;
                float addTime = _currentTime * addSpeed;

                //limit to actual player score
                if(addTime >= _score)
                {
                    // Once capped, this branch runs every remaining frame and calls Stop again
                    // each time.
                    addTime = _score;

                    _soundEmitter.Stop();
                }

                // Example: 5 of 10 points gives 0.2 + 0.5 × 0.8 = 0.6.
                float ratio = _barStartConst + (addTime / _maxScore) * (1f - _barStartConst);

                _pointsBar.Progress = ratio;

                // The shelf top rises from -2.2 to 3.86 at the top score. Half the top score gives
                // 0.83.
                _shelfTop.transform.SetY(-2.2f + 6.06f * (addTime / _maxScore));

                if(_updateScoreRate <= 0f)
                {
                    _scoreDisplay.text = ((int)addTime).ToString();
                    _updateScoreRate = 0.05f;
                }
            }

            // Runs once, because _inUse is cleared here. With a zero fill time it fires on the
            // first frame and shows the final score directly.
            if(_currentTime >= _barIncreaseTime)
            {
                _soundEmitter.Stop();

                _scoreDisplay.text = _score.ToString();
                _inUse = false;

                // Only players on a top score above 0 play the win animation and victory sound,
                // and tied players all win.
                if (_maxScore == _score && _maxScore > 0)
                {
                    _avatarAnimator.SetTrigger("Win");
                    _soundEmitter = SoundManager.Instance.Play(_player.CharacterDefinition.Handle + ":Victory");
                    SoundManager.Instance.PlaySpeech(_player.CharacterDefinition.Handle + ":Win");
                }
                else
                {
                    _avatarAnimator.SetTrigger("Lose");
                }

            }

            _currentTime += Time.deltaTime;
            _updateScoreRate -= Time.deltaTime;
        }
        else if(_soundEmitter && _soundEmitter.Finished)
        {
            SoundManager.Instance.ChannelDucks[(int)SoundManager.Channel.Music] = 1f;
        }
    }
}
