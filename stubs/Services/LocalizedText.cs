// Stand-in for SmartLocalization's LocalizedText component: the Text on the same GameObject shows
// the current language's text for localizedKey, set at Start and again on every language change.
using UnityEngine;
using UnityEngine.UI;

namespace SmartLocalization
{
	public class LocalizedText : MonoBehaviour
	{
		public string localizedKey;

		void Start()
		{
			LanguageManager.Instance.OnChangeLanguage += OnChangeLanguage;
			OnChangeLanguage(LanguageManager.Instance);
		}

		void OnChangeLanguage(LanguageManager thisLanguageManager)
		{
			GetComponent<Text>().text = thisLanguageManager.GetTextValue(localizedKey);
		}
	}
}
