/*
 * Builds the train-selection screen and runs it. Show creates a panel for each owned train and for
 * the first unowned one. It pins the current train's panel to a top section, stacks the other
 * panels in a scroll view and animates the screen in. The close button, a buy or a select each
 * recreate the train and animate the screen out. The closing flag blocks repeat presses until the
 * disappear handler clears it and returns the game to the start screen, and the appear handler may
 * show a fuel-empty tip.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameUI_TrainScreen : MonoBehaviour
{
    private const int tipID_FuelEmpty = 201;

    public GameObject trainScreenUI;
    public Animator trainScreenAnimator;

    public GameObject trainScreenTopSection;
    public ScrollRect trainScreenScrollView;
    public GameObject trainScreenScrollViewContent;

    [Header("Prefabs")]
    public GameObject prefab_train_screen_panel_1;

    /// <summary>
    /// Holds one slot per train type, in step with trainTypes, and is null where no panel exists.
    /// It is allocated on the first populate and then reused, so clear only nulls its slots.
    /// </summary>
    GameObject[] trainScreenPanels = null;

    bool closing = false;

    public void _Start()
    {
        // Visibility is left to the animator's onscreen flag, and Hide here only destroys any
        // existing panels.
        trainScreenUI.SetActive(true);
        Hide();
    }

    public void Show()
    {
        populate();
        layout();

        // A value of 1 is the top of a ScrollRect, so each Show starts scrolled to the top.
        trainScreenScrollView.verticalNormalizedPosition = 1f;

        trainScreenAnimator.SetBool("onscreen", true);
    }

    public void Hide()
    {
        clear();
    }

    void clear()
    {
        if (trainScreenPanels == null)
            return;

        for (int i = trainScreenPanels.Length - 1; i >= 0 ; --i)
        {
            if (trainScreenPanels[i] != null)
            {
                Destroy(trainScreenPanels[i]);
                trainScreenPanels[i] = null;
            }
        }
    }

    void populate()
    {
        clear();

        TrainTypes trainTypes = GameManager.GetInstance().trainTypes;

        if (trainScreenPanels == null)
            trainScreenPanels = new GameObject[trainTypes.trainTypes.Length];

        int notOwnedCount = 0;
        for (int i = 0; i < trainTypes.trainTypes.Length; ++i)
        {
            TrainTypes.TrainType trainType = trainTypes.trainTypes[i];
            CLsaveData.OwnedTrain ownedTrain = CLsaveData.GetInstance().GetOwnedTrain(trainType);

            // Owned trains always get a panel, but unowned ones only while notOwnedCount is 0. So
            // only the first unowned type in array order is shown: owned, unowned, unowned gives
            // panels at indices 0 and 1 only.
            if (ownedTrain != null || ownedTrain == null && notOwnedCount == 0)
            {
                GameObject trainScreenPanel = Instantiate(prefab_train_screen_panel_1);

                trainScreenPanels[i] = trainScreenPanel;

                TrainPanel trainPanel = trainScreenPanel.GetComponent<TrainPanel>();

                trainPanel.Populate(trainType, ownedTrain);

                if (trainType == CLsaveData.GetInstance().currentTrain.trainType)
                {
                    trainPanel.Expand();
                }
                else
                {
                    trainPanel.Collapse();
                }

                if (ownedTrain == null)
                    ++notOwnedCount;
            }
            else
            {
                trainScreenPanels[i] = null;
            }
        }
    }

    void layout()
    {
        float top = 0;

        // In reverse so the UI order is the same
        for (int i = trainScreenPanels.Length - 1; i >= 0; --i)
        {
            GameObject trainScreenPanel = trainScreenPanels[i];

            if (trainScreenPanel != null)
            {
                RectTransform panelTransform = trainScreenPanel.GetComponent<RectTransform>();

                // The current train's panel goes to the top section at the origin. Every other
                // panel is placed top units below the start, and top then grows by the panel's
                // height plus a 10-unit gap.
                if (CLsaveData.GetInstance().currentTrain == trainScreenPanel.GetComponent<TrainPanel>().ownedTrain)
                {
                    panelTransform.anchoredPosition = new Vector2(0, 0);
                    trainScreenPanel.transform.SetParent(trainScreenTopSection.transform, false);
                }
                else
                {
                    panelTransform.anchoredPosition = new Vector2(0, -top);
                    top += panelTransform.sizeDelta.y + 10;

                    trainScreenPanel.transform.SetParent(trainScreenScrollViewContent.transform, false);
                }
            }
        }

        // This drops the trailing gap. Two 100-high panels sit at 0 and -110, top reaches 220, and
        // the content height becomes 210.
        top -= 10;

        trainScreenScrollViewContent.GetComponent<RectTransform>().sizeDelta = new Vector2(0, top);
    }

    public void HandleBackButton()
    {
        // Back presses are ignored until gameStateAge exceeds 1.
        if (Game.GetInstance().gameStateAge > 1f)
            OnTrainScreenCloseButtonPressed();
    }

    public void OnTrainScreenCloseButtonPressed()
    {
		// Set by closeScreen and cleared only when the disappear animation completes, so repeat
		// presses during the exit are dropped.
		if (closing)
			return;

		if (Game.GetInstance().gameState == Game.e_gameState.TrainScreen)
        {
            Game.GetInstance().PlayDefaultButtonSound();
            closeScreen();
        }
        else
        {
            Debug.LogError("This shouldn't happen");
        }
    }

	public void OnTrainPanelDidBuy(TrainPanel trainPanel)
	{
		closeScreen();
	}

	/// <summary>
	/// Shared by the close button and the buy and select callbacks. The buy and select callbacks
	/// skip both the closing check and the button sound.
	/// </summary>
	void closeScreen()
	{
        Game.GetInstance().RecreateTrain();

        trainScreenAnimator.SetBool("onscreen", false);

        closing = true;
	}

	public void OnTrainPanelDidSelect(TrainPanel trainPanel)
	{
		closeScreen();
	}

    public void OnTrainPanelDidRefuel(TrainPanel trainPanel)
    {
        // Marking the tip as seen resets the time that OnAppearAnimationCompleted checks, so the
        // fuel-empty tip stays suppressed until that time again exceeds its threshold.
        CLsaveData.GetInstance().SetSeenTip(tipID_FuelEmpty);
    }

    void OnAppearAnimationCompleted()
    {
        CLsaveData saveData = CLsaveData.GetInstance();

        // The tip needs an empty current train, a last showing longer ago than 60*60*24*365*10
        // (315,360,000), and disableAdsOwned false.
        if(saveData.currentTrain.GetFuelPercentage() <= 0 &&
            saveData.GetTimeSinceLastSeenTip(tipID_FuelEmpty) > (60 * 60 * 24 * 365 * 10) &&
            !saveData.disableAdsOwned)
        {
            Game game = Game.GetInstance();

            if(game.tipDialogSound != null)
            {
                game.uiAudioSource.PlayOneShot(game.tipDialogSound);
            }

            game.gameUI_dialogManager.ShowTutorialDialog(
                SmartLocalization.LanguageManager.Instance.GetTextValue("Dialog.Tutorial.FuelEmpty"),
                SmartLocalization.LanguageManager.Instance.GetTextValue("Dialog.GotIt"),
                onTutorialDialogDismissed,
                false);
        }
    }

    void onTutorialDialogDismissed()
    {
        Game.GetInstance().PlayDefaultButtonSound();
    }

    void OnDisappearAnimationCompleted()
    {
        closing = false;
        Game.GetInstance().SetGameState(Game.e_gameState.StartScreen);
    }
}
