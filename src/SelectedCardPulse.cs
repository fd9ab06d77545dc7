/*
 * Pulses an object between two equal x/y scales with LeanTween, keeping its z scale. Start begins
 * growing. Update watches the scale: once x and y reach the large bound it tweens down, and at the
 * small bound it tweens up again. Each leg takes pulseSpeed seconds.
 */
using UnityEngine;

public class SelectedCardPulse : MonoBehaviour {
	private bool _growing = false;
	[SerializeField]
	private float smallScale = 0.15f;
	[SerializeField]
	private float largeScale = 0.18f;
	[SerializeField]
	private float pulseSpeed = 0.3f;

	void Start () {
		_growing = true;
		pulse (_growing);
	}

	void Update () {
		if (_growing) {
			if (transform.localScale.x >= largeScale) {
				if (transform.localScale.y >= largeScale) {
					_growing = false;
					pulse (_growing);
				}
			}
		}
		if (!_growing) {
			if (transform.localScale.x <= smallScale) {
					if (transform.localScale.y <= smallScale) {
					_growing = true;
					pulse (_growing);
				}
			}
		}
	}

	private void pulse(bool _grow){
		if (_grow == true) {
			LeanTween.scale (gameObject, new Vector3 (largeScale, largeScale, transform.localScale.z), pulseSpeed);
		} else {
			LeanTween.scale (gameObject, new Vector3 (smallScale, smallScale, transform.localScale.z), pulseSpeed);
		}
	}
}
