/*
 * Checks that the English and French language files load through LanguageManager, that every key
 * in the English file has French text, and that choosing French on the language screen reaches
 * every screen, including hidden ones, and survives a restart. The first test takes its keys from
 * the English file itself, so any key added there is checked in French too. The second drives the
 * game through the settings and language screens with the ServiceTests helpers, then restarts to
 * read the choice back from the save.
 */
using System;
using System.IO;
using System.Linq;
using SmartLocalization;
using Xunit;

// The game's language files, through the SmartLocalization replacement.
public class LocalizationTests
{
	[Fact]
	public void EveryKeyHasItsOwnTextInEachLanguage()
	{
		// A key is the text before the first '=' on a line that is not a '#' comment, so
		// "Settings.GPGSSignIn=Sign in…" gives "Settings.GPGSSignIn"; lines without '=' are
		// skipped.
		string[] keys = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Languages", "en.txt"))
			.Where(line => line.Contains('=') && !line.StartsWith("#")).Select(line => line.Substring(0, line.IndexOf('='))).ToArray();
		using (TestGame g = new TestGame(0))
		{
			LanguageManager languages = LanguageManager.Instance;
			// The order is part of the check: English first, then French.
			Assert.Equal(new string[] { "en", "fr" }, languages.GetSupportedLanguages().Select(l => l.languageCode));
			Assert.Equal("Sign in to Google Play Games", languages.GetTextValue("Settings.GPGSSignIn"));
			languages.ChangeLanguage("fr");
			Assert.Equal("Se connecter à Google Play Jeux", languages.GetTextValue("Settings.GPGSSignIn"));
			// A text equal to its own key counts as untranslated, so this runs only after the
			// switch to French.
			Assert.DoesNotContain(keys, key => languages.GetTextValue(key) == key);
		}
	}

	[Fact]
	public void ChoosingFrenchInTheLanguageScreenChangesTheScreensAndIsKept()
	{
		using (TestGame g = ServiceTests.PastTutorial(3))
		{
			ServiceTests.PlayToEnd(g);
			ServiceTests.Enter(g, "GameUI_GameOverEnd.OnSettingsButtonPressed", Game.e_gameState.Settings);
			string screen = ServiceTests.Enter(g, "GameUI_Settings.OnLanguageButtonPressed", Game.e_gameState.Language);
			Assert.Contains("  name: English\n  [LanguageButton(Clone)]\n  name: Français\n", screen);

			// The argument picks the French button; everything after checks screens that were
			// built before the switch.
			g.Run("press GameUI_Language.OnLanguageButtonPressed fr");
			// The hidden store hears of it through OnChangeLanguage.
			GameUI_Store store = Game.GetInstance().gameUI_store;
			Assert.Equal("Doubleur de pièces", store.coinMultiplierButtonTitleText.text);
			Assert.Equal("Sans pub", store.disableAdsButtonTitleText.text);
			Assert.Equal("Le jeu du train", Game.GetInstance().gameUI_startScreen.logoAnimator.transform.Find("title").GetComponent<UnityEngine.UI.Text>().text);

			screen = ServiceTests.Enter(g, "GameUI_Language.OnLanguageCloseButtonPressed", Game.e_gameState.Settings);
			Assert.Contains("GPGSSignInOutButtonText: Se déconnecter de Google Play Jeux\n", screen);
			screen = ServiceTests.Enter(g, "GameUI_Settings.OnSettingsCloseButtonPressed", Game.e_gameState.GameOver_End);
			// The French score label puts a space before its colon, unlike the English "Distance:
			// ".
			Assert.Contains("  scoreText: Distance : ", screen);

			g.Restart();
			// The restart reloads the save, so "fr" here proves the choice was written, not just
			// held in memory.
			Assert.Equal("fr", CLsaveData.GetInstance().language);
			screen = ServiceTests.Enter(g, "GameUI_StartScreen.OnTrainScreenButtonPressed", Game.e_gameState.TrainScreen);
			Assert.Contains("  trainNameText: Vapeur\n  seatsText: Places : 4\n", screen);
		}
	}
}
