using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

/// <summary>
/// The passengers met: one entry per character type with how often it was picked up, unmet ones
/// hidden. Game hands the raw touches over in the Album state; dragging moves the list. Closing
/// returns to the end-of-game screen once the hide animation ends.
/// </summary>
public class GameUI_Album : MonoBehaviour
{
	// ------------------ Inspector Variables ------------------ 
	public GameObject albumUI;						// the parent object of all the album UI items

	public Animator albumAnimator;					// bool "onscreen"; false must end in the event onDisappearAnimationCompleted

	public RectTransform albumViewport;				// the visible area; its sizeDelta.y is the visible height
	public RectTransform albumContent;				// child of the viewport, top-anchored; entries are stacked top-down under it

	[Header("Prefabs")]
	public GameObject prefab_albumEntry;			// root has a RectTransform (sizeDelta.y = height) and a Text

	// ------------------- member variables -------------------

	bool dragging = false;
	Vector2 lastTouchPos;

	// ---------- Start ----------

	public void _Start() {
		Hide ();
	}

	// ---------- Album Screen ----------

	public void Show() {
		populate ();

		dragging = false;
		setScroll (0f);

		albumUI.SetActive (true);
		albumAnimator.SetBool ("onscreen", true);
	}

	public void Hide() {
		for (int i = albumContent.childCount - 1; i >= 0; i--) {
			Destroy (albumContent.GetChild (i).gameObject);
		}

		albumUI.SetActive (false);
	}

	void populate() {
		CharacterTypes.CharacterType[] characterTypes = GameManager.GetInstance ().characterTypes.characterTypes;

		float top = 0;
		for (int i = 0; i < characterTypes.Length; ++i) {
			GameObject entry = Instantiate (prefab_albumEntry);
			entry.transform.SetParent (albumContent, false);

			RectTransform entryTransform = entry.GetComponent<RectTransform> ();
			entryTransform.anchoredPosition = new Vector2 (0, -top);
			top += entryTransform.sizeDelta.y + 10;

			int timesPickedUp = CLsaveData.GetInstance ().GetPassengerTimesPickedUp (characterTypes [i].characterID);
			Text entryText = entry.GetComponent<Text> ();
			if (timesPickedUp > 0) {
				entryText.text = string.Format (LanguageManager.Instance.GetTextValue ("Album.EntryTextFormat"), LanguageManager.Instance.GetTextValue (characterTypes [i].nameKey), timesPickedUp);
			} else {
				entryText.text = LanguageManager.Instance.GetTextValue ("Album.NotMetText");
			}
		}

		top -= 10;
		albumContent.sizeDelta = new Vector2 (albumContent.sizeDelta.x, Mathf.Max (0f, top));
	}

	/// <summary>
	/// 0 shows the top of the list; the most is the list height less the visible height.
	/// </summary>
	void setScroll(float y) {
		float maxScroll = Mathf.Max (0f, albumContent.sizeDelta.y - albumViewport.sizeDelta.y);
		albumContent.anchoredPosition = new Vector2 (albumContent.anchoredPosition.x, Mathf.Clamp (y, 0f, maxScroll));
	}

	// Game calls this every frame in the Album state; the list moves only with the touches below.
	public void _Update() {
	}

	public void HandleTouchBegan(Vector2 touchPos) {
		dragging = true;
		lastTouchPos = touchPos;
	}

	public void HandleTouchMoved(Vector2 touchPos) {
		if (!dragging) {
			return;
		}

		// Moving the finger up moves the list up, showing the entries further down.
		float dy = touchPos.y - lastTouchPos.y;
		setScroll (albumContent.anchoredPosition.y + dy);

		lastTouchPos = touchPos;
	}

	public void HandleTouchEnded(Vector2 touchPos) {
		if (touchPos.y != lastTouchPos.y) {
			HandleTouchMoved (touchPos);
		}
		dragging = false;
	}

	public void HandleTouchCanceled(Vector2 touchPos) {
		dragging = false;
	}

	private void onDisappearAnimationCompleted() {
		if (Game.GetInstance ().gameState == Game.e_gameState.Album) {
			Game.GetInstance ().SwitchToNextState ();
		} else {
			Debug.LogError ("This shouldn't happen");
		}
	}

	// respond to Android back button
	public void HandleBackButton() {
		if (Game.GetInstance ().gameStateAge > 0.5f) {
			OnAlbumCloseButtonPressed ();
		}
	}

	public void OnAlbumCloseButtonPressed() {
		if (albumAnimator.GetBool ("onscreen")) {
			Game.GetInstance ().PlayDefaultButtonSound ();

			Game.GetInstance ().SetNextGameState (Game.e_gameState.GameOver_End);

			albumAnimator.SetBool ("onscreen", false);
		}
	}
}
