// Stand-in for SmartLocalization (Niklas Borglund & Jakob Hillerström's localization package): a
// small replacement with the members the game calls. It reads the game's language files, one
// "<code>.txt" per language in the Languages folder next to the program (src/Languages, copied to
// the output), each line "Key=Text" ("\n" in a text is a line break, lines starting with "#" are
// comments), with "Language.Name" giving the language's name in that language. English ("en") is
// loaded first. A key the current language lacks returns the key itself, so the gap shows on screen.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace SmartLocalization
{
	public delegate void ChangeLanguageEventHandler(LanguageManager thisLanguageManager);

	public class SmartCultureInfo
	{
		public readonly string languageCode;
		public readonly string nativeName;

		public SmartCultureInfo(string languageCode, string nativeName)
		{
			this.languageCode = languageCode;
			this.nativeName = nativeName;
		}
	}

	public class LanguageManager
	{
		private const string defaultLanguageCode = "en";
		private const string nameKey = "Language.Name";

		private static LanguageManager instance;

		public static LanguageManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new LanguageManager();
				}
				return instance;
			}
		}

		public event ChangeLanguageEventHandler OnChangeLanguage;

		private readonly List<SmartCultureInfo> languages = new List<SmartCultureInfo>();
		private readonly Dictionary<string, Dictionary<string, string>> textsByLanguage = new Dictionary<string, Dictionary<string, string>>();
		private Dictionary<string, string> currentTexts = new Dictionary<string, string>();

		private LanguageManager()
		{
			string folder = Path.Combine(AppContext.BaseDirectory, "Languages");
			if (!Directory.Exists(folder))
			{
				Debug.LogError("SmartLocalization: no language folder at " + folder);
				return;
			}

			string[] files = Directory.GetFiles(folder, "*.txt");
			Array.Sort(files, StringComparer.Ordinal);
			foreach (string file in files)
			{
				string code = Path.GetFileNameWithoutExtension(file);
				Dictionary<string, string> texts = readLanguageFile(file);
				string name;
				if (!texts.TryGetValue(nameKey, out name))
				{
					name = code;
				}
				textsByLanguage[code] = texts;
				languages.Add(new SmartCultureInfo(code, name));
			}

			if (textsByLanguage.ContainsKey(defaultLanguageCode))
			{
				currentTexts = textsByLanguage[defaultLanguageCode];
			}
			else
			{
				Debug.LogError("SmartLocalization: no " + defaultLanguageCode + ".txt in " + folder);
			}
		}

		private static Dictionary<string, string> readLanguageFile(string file)
		{
			Dictionary<string, string> texts = new Dictionary<string, string>();
			foreach (string rawLine in File.ReadAllLines(file))
			{
				string line = rawLine.TrimEnd('\r');
				if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#"))
				{
					continue;
				}
				int split = line.IndexOf('=');
				if (split <= 0)
				{
					Debug.LogWarning("SmartLocalization: line without a key in " + file + ": " + line);
					continue;
				}
				string key = line.Substring(0, split).Trim();
				if (texts.ContainsKey(key))
				{
					Debug.LogWarning("SmartLocalization: key " + key + " given twice in " + file);
				}
				texts[key] = line.Substring(split + 1).Replace("\\n", "\n");
			}
			return texts;
		}

		/// <summary>The languages the files hold, ordered by code.</summary>
		public List<SmartCultureInfo> GetSupportedLanguages()
		{
			return new List<SmartCultureInfo>(languages);
		}

		/// <summary>Loads the language and raises OnChangeLanguage; an unknown code is logged and changes nothing.</summary>
		public void ChangeLanguage(string languageCode)
		{
			Dictionary<string, string> texts;
			if (languageCode == null || !textsByLanguage.TryGetValue(languageCode, out texts))
			{
				Debug.LogError("SmartLocalization: language " + languageCode + " is not supported");
				return;
			}

			currentTexts = texts;
			if (OnChangeLanguage != null)
			{
				OnChangeLanguage(this);
			}
		}

		public string GetTextValue(string key)
		{
			string text;
			if (key != null && currentTexts.TryGetValue(key, out text))
			{
				return text;
			}
			return key;
		}

		internal static void Reset()
		{
			instance = null;
		}
	}
}
