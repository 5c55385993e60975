using UnityEngine;
using SmartLocalization;

/// <summary>
/// The component the engine runs, on the "Game Manager" object with Game and the other managers.
/// It loads the save data, starts Game and updates it every frame, gives the two clocks and turns
/// the player's keys and touches into Game's input handlers. It also holds the game's data.
/// </summary>
public class GameManager : MonoBehaviour
{
	private static GameManager _instance = null;

	/// <summary>
	/// Cached; found again by object name once the cached one is destroyed.
	/// </summary>
	public static GameManager GetInstance()
	{
		if (_instance == null)
		{
			_instance = GameObject.Find("Game Manager").GetComponent<GameManager>();
		}
		return _instance;
	}

	[Header("Game Data")]
	public TrainTypes trainTypes = new TrainTypes();
	public CharacterTypes characterTypes = new CharacterTypes();
	public CLlongTermObjectives longTermObjectives = new CLlongTermObjectives();

	[Header("Debug")]
	public bool forceStart = false;				// start every game on forceStartGroundType
	public int forceStartGroundType = 0;
	public bool fastStart = false;				// the train sets off sooner
	public bool infiniteContinues = false;
	public bool showFakeFriendsScores = false;

	[Header("Options")]
	public bool enableScreenShotSharing = true;

	[Header("Rating dialog: all must be reached")]
	public int ratingMinGames = 5;				// games since the rating status was last set
	public int ratingMinTotalDistance = 500;
	public int ratingMinBestScore = 100;
	public int ratingMinScore = 50;				// this game's score

	// A touch that moves further than this fraction of the screen height is a swipe, else a tap.
	private const float swipeMinFractionOfScreenHeight = 0.05f;
	private Vector2 touchStartPos;

	void Awake()
	{
		_instance = this;

		CLsaveData.Load();
		string language = CLsaveData.GetInstance().language;
		if (!string.IsNullOrEmpty(language))
		{
			LanguageManager.Instance.ChangeLanguage(language);
		}
		SetAudioVolume();
	}

	void Start()
	{
		Game.GetInstance()._Start();
	}

	void Update()
	{
		Game game = Game.GetInstance();
		game._Update();

		if (Input.GetKeyDown(KeyCode.UpArrow))
		{
			game.HandleInputUp();
		}
		if (Input.GetKeyDown(KeyCode.DownArrow))
		{
			game.HandleInputDown();
		}
		if (Input.GetKeyDown(KeyCode.LeftArrow))
		{
			game.HandleInputLeft();
		}
		if (Input.GetKeyDown(KeyCode.RightArrow))
		{
			game.HandleInputRight();
		}
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			game.HandleBackButton();
		}

		if (Input.touchCount > 0)
		{
			Touch touch = Input.GetTouch(0);
			switch (touch.phase)
			{
				case TouchPhase.Began:
					touchStartPos = touch.position;
					game.HandleTouchBegan(touch.position);
					break;
				case TouchPhase.Moved:
					game.HandleTouchMoved(touch.position);
					break;
				case TouchPhase.Ended:
					game.HandleTouchEnded(touch.position);
					handleSwipeOrTap(game, touch.position - touchStartPos);
					break;
				case TouchPhase.Canceled:
					game.HandleTouchCanceled(touch.position);
					break;
			}
		}
	}

	void handleSwipeOrTap(Game game, Vector2 move)
	{
		if (move.magnitude <= swipeMinFractionOfScreenHeight * Screen.height)
		{
			game.HandleInputTap();
		}
		else if (Mathf.Abs(move.x) > Mathf.Abs(move.y))
		{
			if (move.x > 0f)
			{
				game.HandleInputRight();
			}
			else
			{
				game.HandleInputLeft();
			}
		}
		else
		{
			// Screen y grows upwards.
			if (move.y > 0f)
			{
				game.HandleInputUp();
			}
			else
			{
				game.HandleInputDown();
			}
		}
	}

	/// <summary>
	/// Scaled game time: 0 while Time.timeScale is 0 (pause, tutorial dialogs).
	/// </summary>
	public float GetGameDeltaTime()
	{
		return Time.deltaTime;
	}

	/// <summary>
	/// Unscaled time, for UI that must run while the game is paused.
	/// </summary>
	public float GetUIDeltaTime()
	{
		return Time.unscaledDeltaTime;
	}

	/// <summary>
	/// Applies the saved sound setting.
	/// </summary>
	public void SetAudioVolume()
	{
		AudioListener.volume = CLsaveData.GetInstance().soundEnabled ? 1f : 0f;
	}

	/// <summary>
	/// A long-term objective unlocked unlockID at the end of a game (the caller saves). A ground type is
	/// recorded so the next games start on it, and the player is told.
	/// </summary>
	public void handleUnlocked(int unlockID)
	{
		Game game = Game.GetInstance();
		string text;

		if (game.groundList.ContainsGroundWithUnlockID(unlockID))
		{
			CLsaveData.GetInstance().RecordGroundUnlocked(unlockID);
			string nameKey = "";
			foreach (GroundData.GroundType groundType in game.groundData.groundTypes)
			{
				if (groundType.unlockID == unlockID)
				{
					nameKey = groundType.nameKey;
				}
			}
			text = string.Format(LanguageManager.Instance.GetTextValue("Dialog.GroundTypeUnlockedFormat"), LanguageManager.Instance.GetTextValue(nameKey));
		}
		else
		{
			text = LanguageManager.Instance.GetTextValue("Dialog.Unlocked");
		}

		game.gameUI_dialogManager.ShowStandardDialog(text, LanguageManager.Instance.GetTextValue("Dialog.OK"), null, false);
	}
}
