using UnityEngine;

/// <summary>
/// Lists the tutorial and every enabled ground type as GroundTypePanels. Choosing one queues it
/// as the next start and rebuilds the level through Loading; closing returns to the start screen.
/// Both leave when the hide animation ends (onDisappearAnimationCompleted).
/// </summary>
public class GameUI_GroundTypesScreen : MonoBehaviour
{
	// ------------------ Inspector Variables ------------------ 
	public GameObject groundTypesScreenUI;			// the parent object of all the ground types UI items

	public Animator groundTypesScreenAnimator;		// bool "onscreen"; false must end in the event onDisappearAnimationCompleted

	public RectTransform groundTypesScreenContent;	// the panels are stacked top-down under this (a scroll view's content)

	[Header("Prefabs")]
	public GameObject prefab_groundTypePanel;		// has a GroundTypePanel and a RectTransform whose sizeDelta.y is its height

	// ---------- Start ----------

	public void _Start() {
		Hide ();
	}

	// ---------- Ground Types Screen ----------

	public void Show() {
		populate ();

		groundTypesScreenUI.SetActive (true);
		groundTypesScreenAnimator.SetBool ("onscreen", true);
	}

	public void Hide() {
		for (int i = groundTypesScreenContent.childCount - 1; i >= 0; i--) {
			Destroy (groundTypesScreenContent.GetChild (i).gameObject);
		}

		groundTypesScreenUI.SetActive (false);
	}

	void populate() {
		GroundData.GroundType[] groundTypes = Game.GetInstance ().groundData.groundTypes;

		// The tutorial entry comes first; it plays on ground type 0, as the first game does.
		float top = 0;
		addPanel (0, groundTypes [0], true, ref top);
		for (int i = 0; i < groundTypes.Length; ++i) {
			if (groundTypes [i].enabled) {
				addPanel (i, groundTypes [i], false, ref top);
			}
		}

		// Remove the gap after the last panel
		top -= 10;
		groundTypesScreenContent.sizeDelta = new Vector2 (groundTypesScreenContent.sizeDelta.x, top);
		groundTypesScreenContent.anchoredPosition = new Vector2 (groundTypesScreenContent.anchoredPosition.x, 0);
	}

	void addPanel(int groundTypeNum, GroundData.GroundType groundType, bool tutorial, ref float top) {
		GameObject panel = Instantiate (prefab_groundTypePanel);
		panel.transform.SetParent (groundTypesScreenContent, false);

		RectTransform panelTransform = panel.GetComponent<RectTransform> ();
		panelTransform.anchoredPosition = new Vector2 (0, -top);
		top += panelTransform.sizeDelta.y + 10;

		panel.GetComponent<GroundTypePanel> ().initialise (groundTypeNum, groundType, tutorial);
	}

	/// <summary>
	/// Called by a GroundTypePanel once the type is unlocked (or has just been bought).
	/// </summary>
	public void OnSelectGroundType(int groundTypeNum, bool tutorial) {
		if (groundTypesScreenAnimator.GetBool ("onscreen")) {
			Game.GetInstance ().SetNextStartGroundType (groundTypeNum, tutorial);

			// Loading rebuilds the level on the queued ground type, then shows the start screen.
			Game.GetInstance ().SetNextGameState (Game.e_gameState.Loading);

			groundTypesScreenAnimator.SetBool ("onscreen", false);
		}
	}

	private void onDisappearAnimationCompleted() {
		if (Game.GetInstance ().gameState == Game.e_gameState.GroundTypesScreen) {
			Game.GetInstance ().SwitchToNextState ();
		} else {
			Debug.LogError ("This shouldn't happen");
		}
	}

	// respond to Android back button
	public void HandleBackButton() {
		if (Game.GetInstance ().gameStateAge > 0.5f) {
			OnGroundTypesScreenCloseButtonPressed ();
		}
	}

	public void OnGroundTypesScreenCloseButtonPressed() {
		if (groundTypesScreenAnimator.GetBool ("onscreen")) {
			Game.GetInstance ().PlayDefaultButtonSound ();

			Game.GetInstance ().SetNextGameState (Game.e_gameState.StartScreen);

			groundTypesScreenAnimator.SetBool ("onscreen", false);
		}
	}
}
