/*
 * Turns text commands into engine frames and input, so the train game can be played from typed
 * lines or a test script. Start clears all engine state, points the save and streaming folders at
 * the given folder, seeds Random, names the layers, builds the scene and starts its splash, so it
 * must come before any Run. Run splits a line into words and acts on the first one. Every input
 * command puts its key or touch on Input and then steps one frame, so that frame's Update sees it.
 * An exception from any command, including a button handler called by reflection, is logged and
 * returned as one "error:" line. Screen reads the Game and CLsaveData instances and the scene's
 * shown screens to print what a player would see.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

// The host's part of a build: sets up the engine stand-in, builds the scene and turns typed
// commands into frames and input. Tests drive the game through the same Run(commandLine).
public class Host
{
	/// <summary>
	/// Each step is 1/30 s of unscaled time, so "frames 30" advances one second, and scaled time
	/// moves by this times Time.timeScale.
	/// </summary>
	public const float FrameTime = 1f / 30f;

	public Scene scene { get; private set; }

	/// <summary>
	/// press looks up type names only in the assembly that defines Game, so a name must be that
	/// type's full name there.
	/// </summary>
	static readonly Assembly gameAssembly = typeof(Game).Assembly;

	public static Host Start(string saveFolder, int seed)
	{
		// Resetting first lets Start be called again, for instance once per test, with no objects,
		// coroutines or time left from an earlier run.
		EngineHost.Reset();

		Directory.CreateDirectory(saveFolder);
		string streamingFolder = Path.Combine(saveFolder, "StreamingAssets");
		Directory.CreateDirectory(streamingFolder);

		Application.persistentDataPath = saveFolder;
		Application.streamingAssetsPath = streamingFolder;
		Application.productName = "Train Game";
		Application.version = "1.0";
		UnityEngine.Random.InitState(seed);
		// Index is the layer number: Default is layer 0, Buffer 1, TrainEngine 2, TrainCarriage 3
		// and TrainLookahead 4. This replaces the default table that Reset set.
		EngineHost.SetLayers("Default", "Buffer", "TrainEngine", "TrainCarriage", "TrainLookahead");

		Host host = new Host();
		host.scene = SceneBuilder.Build(streamingFolder);
		host.scene.StartSplash();
		return host;
	}

	/// <summary>
	/// Runs one typed command and returns what it printed (empty for most commands).
	/// </summary>
	public string Run(string commandLine)
	{
		// Splits on spaces and tabs and drops empty entries, so "frames   5" and a tab-indented
		// line read the same.
		string[] words = commandLine.Trim().Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
		// A blank line, or one whose first word starts with #, prints nothing and steps no frame.
		if (words.Length == 0 || words[0].StartsWith("#"))
		{
			return "";
		}
		try
		{
			switch (words[0])
			{
				case "frames":
					// Needs exactly one whole number of 0 or more, and "frames 0" is accepted and
					// steps nothing.
					if (words.Length != 2 || !int.TryParse(words[1], out int n) || n < 0)
					{
						return "error: usage: frames N\n";
					}
					Frames(n);
					return "";
				case "up": return key(KeyCode.UpArrow);
				case "down": return key(KeyCode.DownArrow);
				case "left": return key(KeyCode.LeftArrow);
				case "right": return key(KeyCode.RightArrow);
				case "back": return key(KeyCode.Escape);
				case "tap": return tap(words);
				case "drag": return drag(words);
				case "press": return press(words);
				case "screen": return Screen();
				case "quit": return "";
				default:
					return "error: unknown command '" + words[0] + "' (frames N, up, down, left, right, back, tap [x y], drag x1 y1 x2 y2, press Type.Method [arg], screen, quit)\n";
			}
		}
		catch (Exception e)
		{
			// As Unity logs a script's exception and goes on, the command reports it and the
			// program goes on with the next one.
			Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
			Debug.LogError(inner.ToString());
			return "error: " + inner.GetType().Name + ": " + inner.Message + "\n";
		}
	}

	public void Frames(int n)
	{
		// The quit flag is checked before each step, so after Application.Quit the rest of the n
		// frames are skipped, and if the flag is already set no frame is stepped.
		for (int i = 0; i < n && !EngineHost.quitRequested; i++)
		{
			EngineHost.Step(FrameTime);
		}
	}

	/// <summary>
	/// Each key command sets the key and then steps exactly one frame, so that frame's Update sees
	/// the press.
	/// </summary>
	string key(KeyCode keyCode)
	{
		Input.SetKeyDown(keyCode);
		Frames(1);
		return "";
	}

	string tap(string[] words)
	{
		// The default point is the screen centre, which with the 1080 by 1920 screen that Reset
		// sets is (540, 960).
		Vector2 p = new Vector2(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f);
		// "tap 100 200" uses that point instead, while any other word count, or a coordinate that
		// is not a number, gives the usage error.
		if (words.Length == 3)
		{
			if (!parseFloat(words[1], out p.x) || !parseFloat(words[2], out p.y))
			{
				return "error: usage: tap [x y]\n";
			}
		}
		else if (words.Length != 1)
		{
			return "error: usage: tap [x y]\n";
		}
		// Began and Ended go in two separate frames, so a tap takes two frames.
		touch(TouchPhase.Began, p);
		touch(TouchPhase.Ended, p);
		return "";
	}

	string drag(string[] words)
	{
		float x1, y1, x2, y2;
		if (words.Length != 5 || !parseFloat(words[1], out x1) || !parseFloat(words[2], out y1)
			|| !parseFloat(words[3], out x2) || !parseFloat(words[4], out y2))
		{
			return "error: usage: drag x1 y1 x2 y2\n";
		}
		// Takes three frames: a press at the start, one Moved straight to the end point with
		// nothing in between, then a release there.
		touch(TouchPhase.Began, new Vector2(x1, y1));
		touch(TouchPhase.Moved, new Vector2(x2, y2));
		touch(TouchPhase.Ended, new Vector2(x2, y2));
		return "";
	}

	void touch(TouchPhase phase, Vector2 position)
	{
		Input.SetTouch(phase, position);
		Frames(1);
	}

	static bool parseFloat(string s, out float f)
	{
		// Invariant culture means "12.5" reads the same whatever the machine's locale, and
		// exponents such as "1e3" are accepted too.
		return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f);
	}

	// press Type.Method [arg]: what a UI button's onClick does: a button handler (On...Pressed) of the
	// first active component of that type (Type[i].Method: the i-th, from 0, in creation order), on a
	// screen that is shown.
	string press(string[] words)
	{
		// A name with no dot, or with a dot as its first character, is rejected, so "press
		// .OnXPressed" fails here.
		if (words.Length < 2 || words[1].IndexOf('.') <= 0)
		{
			return "error: usage: press Type.Method [arg]\n";
		}
		// Splits at the last dot, so "Panel[1].OnPlayPressed" gives type "Panel[1]" and method
		// "OnPlayPressed". A trailing dot leaves an empty method name, which the pattern check
		// below rejects.
		string typeName = words[1].Substring(0, words[1].LastIndexOf('.'));
		string methodName = words[1].Substring(words[1].LastIndexOf('.') + 1);
		// All words after the name form one argument joined by single spaces, so runs of blanks
		// inside it collapse to one.
		string arg = words.Length > 2 ? string.Join(" ", words, 2, words.Length - 2) : null;
		// Only names of the form On<word>Pressed can be called, so press reaches no other public
		// method.
		if (!Regex.IsMatch(methodName, "^On\\w+Pressed$"))
		{
			return "error: " + methodName + " is not a button handler (On...Pressed)\n";
		}

		// Type[i]: the i-th (from 0) active component of that type, when there are several (panels).
		int index = 0;
		Match indexed = Regex.Match(typeName, @"^(\w+)\[(\d+)\]$");
		if (indexed.Success)
		{
			typeName = indexed.Groups[1].Value;
			// For example, "Panel[2]" becomes type Panel with index 2. A number too big for int
			// throws, and Run's catch reports that as an error.
			index = int.Parse(indexed.Groups[2].Value, CultureInfo.InvariantCulture);
		}
		Type type = gameAssembly.GetType(typeName);
		if (type == null || !typeof(Component).IsAssignableFrom(type))
		{
			return "error: no component type '" + typeName + "'\n";
		}
		UnityEngine.Object[] found = UnityEngine.Object.FindObjectsOfType(type);
		// Index 0 with no such component also ends here, and the [i] suffix is printed only for a
		// nonzero index.
		if (index >= found.Length)
		{
			return "error: no active " + typeName + (index > 0 ? "[" + index + "]" : "") + " in the scene\n";
		}
		Component target = (Component)found[index];
		// Where the component has the handler's own button (OnMuteButtonPressed: muteButton), that is
		// what must be on a shown screen.
		Transform button = SceneBuilder.FindEnding(target.transform, methodName.Substring(2, methodName.Length - 9));
		// When there is no such child, the component's own object must be reachable instead.
		if (!scene.IsReachable(button != null ? button.gameObject : target.gameObject))
		{
			return "error: " + (button != null ? button.name + " of " : "") + typeName + (index > 0 ? "[" + index + "]" : "") + " is not on a shown screen\n";
		}

		MethodInfo method = null;
		// Takes the first public instance method of that name whose parameters fit. With no
		// argument that means no parameters or one optional one; with an argument, exactly one
		// parameter of any type, which parseArgument must then read.
		foreach (MethodInfo m in type.GetMethods(BindingFlags.Public | BindingFlags.Instance))
		{
			if (m.Name != methodName)
			{
				continue;
			}
			ParameterInfo[] ps = m.GetParameters();
			bool fits = arg == null
				? (ps.Length == 0 || (ps.Length == 1 && ps[0].IsOptional))
				: ps.Length == 1;
			if (fits)
			{
				method = m;
				break;
			}
		}
		if (method == null)
		{
			return "error: " + typeName + " has no public method " + methodName + (arg == null ? "()" : "(arg)") + "\n";
		}

		object[] callArgs = new object[method.GetParameters().Length];
		if (callArgs.Length == 1)
		{
			ParameterInfo p = method.GetParameters()[0];
			if (arg == null)
			{
				// An optional parameter called without an argument gets its declared default
				// value.
				callArgs[0] = p.DefaultValue;
			}
			else if (!parseArgument(arg, p.ParameterType, out callArgs[0]))
			{
				return "error: cannot read '" + arg + "' as " + p.ParameterType.Name + "\n";
			}
		}
		// Invoke wraps a handler's exception in TargetInvocationException, and Run's catch unwraps
		// it so the handler's own exception is reported.
		object result = method.Invoke(target, callArgs);
		// One frame follows the call, as for keys and touches, so Update sees what the handler
		// changed.
		Frames(1);
		// A non-void result is printed after the command's own name, index included, for example
		// "Shop.OnBuyPressed -> True".
		return method.ReturnType == typeof(void) ? "" : words[1] + " -> " + result + "\n";
	}

	/// <summary>
	/// Reads only string, int, float, bool and enum parameters, and any other type fails. bool
	/// takes true or false in any case, and enum names match without regard to case.
	/// </summary>
	static bool parseArgument(string s, Type t, out object value)
	{
		value = null;
		if (t == typeof(string)) { value = s; return true; }
		if (t == typeof(int)) { bool ok = int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i); value = i; return ok; }
		if (t == typeof(float)) { bool ok = parseFloat(s, out float f); value = f; return ok; }
		if (t == typeof(bool)) { bool ok = bool.TryParse(s, out bool b); value = b; return ok; }
		if (t.IsEnum)
		{
			try { value = Enum.Parse(t, s, true); return true; }
			catch (ArgumentException) { return false; }
		}
		return false;
	}

	/// <summary>
	/// What the player sees: the game state, a few figures, then every screen shown and its texts.
	/// </summary>
	public string Screen()
	{
		StringBuilder sb = new StringBuilder();
		Game game = Game.GetInstance();
		CLsaveData save = CLsaveData.GetInstance();
		sb.Append("state: ").Append(game.gameState).Append('\n');
		sb.Append("money: ").Append(save.money)
			.Append("  distance: ").Append(game.distanceTravelledThisGame)
			.Append("  best: ").Append(save.bestScore)
			.Append("  passengers: ").Append(game.passengersCollectedThisGame)
			.Append("  dropped off: ").Append(game.passengersDroppedOffThisGame)
			.Append("  spins: ").Append(save.spinsRemaining)
			.Append("  ground: ").Append(groundAhead(game))
			.Append('\n');
		// Track and train positions are printed only while the game is Playing.
		if (game.gameState == Game.e_gameState.Playing)
		{
			// Where the track has been laid to and where the train is, so steering can be followed.
			Vector3 end;
			float rotation;
			game.trackList.GetTrackEndPositionAndRotation(out end, out rotation);
			Vector3 front = game.train.GetFrontPos();
			// The track end is printed unrounded and the train front rounded to whole units.
			// Direction 0 to 3 is named up, right, down, left.
			sb.Append("track end: ").Append(end.x).Append(", ").Append(end.z)
				.Append(" heading ").Append(new string[] { "up", "right", "down", "left" }[game.trackList.GetTrackEndDirection()])
				.Append("  train front: ").Append(Mathf.Round(front.x)).Append(", ").Append(Mathf.Round(front.z)).Append('\n');
		}
		// Screens are printed in the scene's list order: for each shown one, its header, then its
		// visible buttons and texts.
		foreach (ScreenEntry entry in scene.screens)
		{
			if (!entry.IsShown())
			{
				continue;
			}
			sb.Append('[').Append(entry.Header()).Append("]\n");
			appendTexts(sb, entry.screenObject.transform);
		}
		return sb.ToString();
	}

	// The ground type at the end of the track (where the player is steering).
	static string groundAhead(Game game)
	{
		// Gives the label of the ground type under the track end, and a type outside the table,
		// such as -1, is printed as its number.
		int groundType = game.groundList.GetGroundTypeAtZ(game.trackList.GetTrackEndZ());
		GroundData.GroundType[] types = game.groundData.groundTypes;
		return groundType >= 0 && groundType < types.Length ? types[groundType].editorLabel : groundType.ToString();
	}

	/// <summary>
	/// Matches rich-text color spans whose eight-digit color ends in alpha 00, that is, text drawn
	/// fully transparent. The lazy .*? stops at the first &lt;/color&gt;, and Singleline lets a
	/// span cross line breaks.
	/// </summary>
	static readonly Regex hiddenText = new Regex("<color=#[0-9a-fA-F]{6}00>.*?</color>", RegexOptions.Singleline);

	void appendTexts(StringBuilder sb, Transform t)
	{
		// The walk stops here, so an inactive or off-screen object hides all its children as well.
		if (!t.gameObject.activeInHierarchy || !scene.IsOnScreen(t.gameObject))
		{
			return;
		}
		// A button is listed by its object name in brackets, before its own text and its children.
		if (t.gameObject.GetComponent<Button>() != null)
		{
			sb.Append("  [").Append(t.gameObject.name).Append("]\n");
		}
		Text text = t.gameObject.GetComponent<Text>();
		if (text != null && !string.IsNullOrEmpty(text.text))
		{
			// For example, "Play\nnow" becomes "Play / now". Text made only of transparent spans
			// leaves nothing and prints no line.
			string shown = hiddenText.Replace(text.text, "").Replace("\r", "").Replace("\n", " / ");
			if (shown.Length > 0)
			{
				sb.Append("  ").Append(t.gameObject.name).Append(": ").Append(shown).Append('\n');
			}
		}
		// Children are visited depth first in sibling order, so texts come out in hierarchy order.
		for (int i = 0; i < t.childCount; i++)
		{
			appendTexts(sb, t.GetChild(i));
		}
	}
}
