/*
 * Shows one ground type, or the tutorial entry, as a panel that either selects it or sells it.
 * initialise must run first, since the checks and the button read the number, tutorial flag and
 * ground type it stores. Locked panels are tinted, show the lock and a buy button with the
 * formatted cost, and narrow the text to make room.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class GroundTypePanel : MonoBehaviour {

	public Image groundTypeImage;
    public GameObject groundTypeLockedImage;
    public Text groundTypeText;
    public GameObject groundTypeBuyButton;
    public Text groundTypeBuyButtonText;

    public Color lockedColor;
    public Color selectedTextColor;

    [Header("Tutorial")]
    public string tutorialNameKey;
    public Sprite tutorialSprite;

    private int groundTypeNum;
    private bool tutorial;
    private GroundData.GroundType groundType;
	
	/// <summary>
	/// Needs the type to be enabled and its unlockID unlocked in the save data; the tutorial panel
	/// uses the same lock state.
	/// </summary>
	private bool isUnlocked()
	{
		return groundType.enabled && CLsaveData.GetInstance().IsUnlocked(groundType.unlockID);
	}
    /// <summary>
    /// The tutorial flag tells tutorial and normal panels for the same number apart.
    /// </summary>
    private bool isSelected()
    {
		return Game.GetInstance().startGroundType == groundTypeNum && Game.GetInstance().isTutorial == tutorial;
    }

	// Use this for initialization
	public void initialise (int _groundTypeNum, GroundData.GroundType _groundType, bool _tutorial) 
	{
        groundTypeNum = _groundTypeNum;
        tutorial = _tutorial;
		groundType = _groundType;

		if (tutorial)
		{
			groundTypeImage.sprite = tutorialSprite;
			groundTypeText.text = LanguageManager.Instance.GetTextValue(tutorialNameKey);
		}
		else
		{
			// Update the display
			groundTypeImage.sprite = groundType.sprite;
			groundTypeText.text = LanguageManager.Instance.GetTextValue(groundType.nameKey);
		}

        groundTypeText.color = isSelected() ? selectedTextColor : Color.white;

		RectTransform textRT = groundTypeText.rectTransform;
		if (isUnlocked())
		{
			groundTypeImage.color = Color.white;
			groundTypeLockedImage.SetActive(false);
			// The text's right edge sits 15 units in when unlocked and 147 units in when the buy
			// button is shown.
			textRT.offsetMax = new Vector2 (-15, textRT.offsetMax.y);
			groundTypeBuyButton.SetActive(false);
		}
		else
		{
			groundTypeImage.color = lockedColor;
			groundTypeLockedImage.SetActive(true);
			textRT.offsetMax = new Vector2 (-147, textRT.offsetMax.y);
			groundTypeBuyButton.SetActive(true);
			string format = LanguageManager.Instance.GetTextValue("TrainPanel.BuyButtonTextFormat");
			groundTypeBuyButtonText.text = string.Format(format, CLutil.FormatCost(groundType.unlockCost));
		}
	
	}
    public void OnSelectOrBuyButtonPressed()
    {
		// UISounds - BUTTON
		Game.GetInstance().PlayDefaultButtonSound();

        if (isUnlocked())
        {
            Game.GetInstance().gameUI_groundTypesScreen.OnSelectGroundType(groundTypeNum, tutorial);
        }
        else
        {
            CLsaveData saveData = CLsaveData.GetInstance();

            Debug.Log("BUY");

			int cost = groundType.unlockCost;

			// If affordable, the type is paid for, unlocked and saved before being selected;
			// otherwise the coin store opens with the cost.
			if (saveData.money >= cost)
			{
				// Record analytics before removing money from savedata so that this purchase can be included in future analytics
				GameManager.GetInstance().GetComponent<CLanalytics>().RecordSpend (cost, "Buy Environment", "Buy " + groundType.editorLabel, CLsaveData.GetInstance ().totalMoneyRemoved + cost);

				saveData.RemoveMoney(cost);
                saveData.Unlock(groundType.unlockID);

                saveData.RecordGroundUnlocked(groundType.unlockID);

                saveData.Save();
                Game.GetInstance().gameUI_groundTypesScreen.OnSelectGroundType(groundTypeNum, tutorial);
			}
			else
			{
				Game.GetInstance().gameUI_coinStore.Show(cost);
			}
        }
    }
}
