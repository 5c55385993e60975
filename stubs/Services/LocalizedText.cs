// Stand-in for SmartLocalization's LocalizedText component: the Text on the same GameObject shows
// the current language's text for localizedKey, set at Start and again on every language change.
using UnityEngine;
using UnityEngine.UI;

namespace SmartLocalization
{
	public class LocalizedText : MonoBehaviour
	{
		public string localizedKey;

		private LanguageManager languageManager;

		void Start()
		{
			languageManager = LanguageManager.Instance;
			languageManager.OnChangeLanguage += OnChangeLanguage;
			OnChangeLanguage(languageManager);
		}

		void OnDestroy()
		{
			if (languageManager != null)
			{
				languageManager.OnChangeLanguage -= OnChangeLanguage;
			}
		}

		void OnChangeLanguage(LanguageManager thisLanguageManager)
		{
			GetComponent<Text>().text = thisLanguageManager.GetTextValue(localizedKey);
		}
	}
}
