using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A text that rises over a world position on the UI and then goes: made by GameUI_Risers under
/// its container, which lies inside a Canvas. Runs on game time, so it stops while paused.
/// </summary>
public class CLtextRiser : MonoBehaviour
{
	// The riser object holds a Text next to this; its RectTransform is anchored at the canvas's
	// bottom-left.

	// ------------------- member variables -------------------

	private Vector2 basePos;						// the world position projected to canvas units
	private float fromY;
	private float toY;
	private float duration;
	private float age;

	public void Setup(Vector3 pos, string text, Color color, float _fromY, float _toY, float _duration) {
		Text riserText = GetComponent<Text> ();
		riserText.text = text;
		riserText.color = color;

		fromY = _fromY;
		toY = _toY;
		duration = _duration;

		// As Game places the tutorial highlight: viewport position times the size of the canvas
		// above (found even while the container is hidden).
		RectTransform canvasRect = transform.parent.GetComponent<RectTransform> ();
		while (canvasRect.GetComponent<Canvas> () == null) {
			canvasRect = canvasRect.parent.GetComponent<RectTransform> ();
		}
		Vector3 viewportPos = Game.GetInstance ().cam_main_persp.GetComponent<Camera> ().WorldToViewportPoint (pos);
		basePos = new Vector2 (viewportPos.x * canvasRect.sizeDelta.x, viewportPos.y * canvasRect.sizeDelta.y);

		setPosition ();
	}

	void Update() {
		age += GameManager.GetInstance ().GetGameDeltaTime ();

		if (age >= duration) {
			Destroy (gameObject);
		} else {
			setPosition ();
		}
	}

	void setPosition() {
		float y = fromY + (toY - fromY) * (age / duration);
		(transform as RectTransform).anchoredPosition = basePos + new Vector2 (0f, y);
	}
}
