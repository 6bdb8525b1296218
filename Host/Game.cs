// The host's part of WarSpace, Unity's part and no more: the settings, the start (saved state, services, login,
// first scene), the frames, and the typed commands that stand in for the screen and the touches.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;

public class Settings
{
	public const string Usage = "usage: Host [--host 127.0.0.1] [--port 5055] [--user NAME] [--password WORD] [--save FOLDER] [--bot] [--editor] [--commands FILE]";

	public string Host = "127.0.0.1";
	public int Port;			// 0: Interop's default
	public string User, Password, SaveFolder, CommandFile;
	public bool Bot, Editor;

	public static Settings Parse(string[] args)
	{
		Settings s = new Settings();
		for (int i = 0; i < args.Length; i++)
		{
			string value = i + 1 < args.Length ? args[i + 1] : null;
			switch (args[i])
			{
			case "--bot": s.Bot = true; continue;
			case "--editor": s.Editor = true; continue;
			case "--host": s.Host = value; break;
			case "--port": if (!int.TryParse(value, out s.Port)) return null; break;
			case "--user": s.User = value; break;
			case "--password": s.Password = value; break;
			case "--save": s.SaveFolder = value; break;
			case "--commands": s.CommandFile = value; break;
			default: return null;
			}
			if (value == null) return null;
			i++;
		}
		return s;
	}
}

/// <summary>The game as the tests drive it: Start, then Execute one typed command at a time; each returns what was printed.</summary>
public class Game
{
	public const float FrameTime = 1f / 30f;
	const string Commands = "commands: show | click <path> [x z] | type <path> <text> | wait <seconds> | quit";

	Settings settings;
	GameObject selected;

	public bool Running { get; private set; }

	public string Start(Settings settings)
	{
		this.settings = settings;
		return Capture(Begin);
	}

	public string Execute(string line) { return Running ? Capture(() => Run(line)) : ""; }

	void Begin()
	{
		FrameLoop.Reset();
		Application.isEditor = settings.Editor;
		MenuUI.BotMode = settings.Bot;
		if (settings.SaveFolder != null) Utilities.SaveFolder = settings.SaveFolder;
		Scenes.Register();
		Running = true;
		if (settings.Editor)
		{
			// Battle_Offline sets up an AI battle when there is no local player yet; the services stay offline
			Player.Local = null;
			Scenes.Services();
			Application.LoadLevel("battle_template");
			Settle();
			return;
		}
		Player.Local = Utilities.LoadState("local");
		Utilities.VerifyLocalData();
		string user = settings.User ?? Player.Local.username, password = settings.Password ?? Player.Local.Password ?? "";
		if (string.IsNullOrEmpty(user))
		{
			Stop("No user name: start with --user NAME.");
			return;
		}
		Interop interop = Scenes.Services().GetComponent<Interop>();
		interop.ServerHost = settings.Host;
		if (settings.Port > 0) interop.ServerPort = settings.Port;
		interop.Connect();
		Request login = interop.Login(user, password);
		bool answered = false;
		login.OnComplete += () => answered = true;
		for (DateTime until = DateTime.Now.AddSeconds(10); !answered && DateTime.Now < until && Running; Thread.Sleep(5)) Frame();
		if (!answered || !login.successful)
		{
			Stop(!answered ? "No answer from the server at " + interop.ServerHost + ":" + interop.ServerPort + "."
				: login.ReturnCode == 2 ? "The server refuses this version (" + Interop.Version + ")." : "Login refused: wrong password for " + user + ".");
			return;
		}
		Player.Local.username = user;
		Player.Local.Password = password;
		Utilities.VerifyLocalData();
		Utilities.SaveState(Player.Local, "local");
		Console.WriteLine("Logged in as " + user + ".");
		Application.LoadLevel("menus");
		Settle();
	}

	void Run(string line)
	{
		List<string> words = Words(line);
		if (words.Count == 0 || words[0].StartsWith("#")) return;
		float x, z;
		switch (words[0])
		{
		case "show": Show(); break;
		case "click":
			if (words.Count == 4 && float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out x) && float.TryParse(words[3], NumberStyles.Float, CultureInfo.InvariantCulture, out z))
				Click(words[1], new Vector3(x, 0, z));
			else if (words.Count == 2) Click(words[1], null);
			else Console.WriteLine(Commands);
			break;
		case "type":
			if (words.Count >= 2) Type(words[1], string.Join(" ", words.Skip(2)));
			else Console.WriteLine(Commands);
			break;
		case "wait":
			if (words.Count == 2 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out x))
				for (int frames = (int)Math.Ceiling(x / FrameTime - 0.001); frames > 0 && Running; frames--) Frame();
			else Console.WriteLine(Commands);
			break;
		case "quit": Stop(null); break;
		default: Console.WriteLine(Commands); break;
		}
	}

	// One frame of 1/30 s; a short real sleep while requests wait for the server's answer
	void Frame()
	{
		FrameLoop.Step(FrameTime);
		if (Application.quitRequested) Stop("The game quit.");
		else if (!settings.Editor && Interop.Instance != null && Interop.Instance.PendingRequests > 0) Thread.Sleep(1);
	}

	// The first second of the first scene, so that its screens have started before the first command
	void Settle()
	{
		for (int i = 0; i < 30 && Running; i++) Frame();
	}

	// The application ends: OnApplicationQuit, then every object goes (OnDisable, OnDestroy; Interop disconnects)
	void Stop(string reason)
	{
		if (reason != null) Console.WriteLine(reason);
		foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>()) t.SendMessage("OnApplicationQuit");
		FrameLoop.Reset();
		Running = false;
	}

	// A touch as NGUI's camera makes it: the ray's hit in UICamera.lastHit, then press, select, release and click
	void Click(string path, Vector3? local)
	{
		GameObject go = Find(path);
		if (go == null) return;
		Collider collider = go.GetComponent<Collider>();
		if (collider != null && !collider.enabled)
		{
			Console.WriteLine(path + " takes no touches now.");
			return;
		}
		Vector3 point = local.HasValue ? go.transform.TransformPoint(local.Value) : go.transform.position;
		Ray ray = local.HasValue ? new Ray(point + Vector3.up * 10000f, Vector3.down) : new Ray(point - Vector3.forward * 10000f, Vector3.forward);
		RaycastHit hit;
		Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << go.layer);
		UICamera.lastHit = hit;
		if (selected != null && selected != go) selected.SendMessage("OnSelect", false);
		selected = go;
		go.SendMessage("OnPress", true);
		go.SendMessage("OnSelect", true);
		go.SendMessage("OnPress", false);
		go.SendMessage("OnClick");
		Frame();
	}

	void Type(string path, string text)
	{
		GameObject go = Find(path);
		UIInput input = go != null ? go.GetComponent<UIInput>() : null;
		if (go != null && input == null) Console.WriteLine(path + " is no input.");
		if (input == null) return;
		input.value = text;
		input.Submit();
		Frame();
	}

	// An active object by its full path, or by the end of its path when that is unique; "path#N": the N-th of the objects it names
	GameObject Find(string path)
	{
		int n = 0, hash = path.LastIndexOf('#');
		if (hash > 0 && int.TryParse(path.Substring(hash + 1), out n)) path = path.Substring(0, hash);
		List<Transform> found = new List<Transform>();
		foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
		{
			string full = PathOf(t);
			if (full == path && n == 0) return t.gameObject;
			if (full == path || full.EndsWith("/" + path)) found.Add(t);
		}
		if (found.Count == 1 && n == 0 || n >= 1 && n <= found.Count) return found[Math.Max(n, 1) - 1].gameObject;
		Console.WriteLine(found.Count == 0 ? "No active object at " + path + "." : "Which " + path + "? " + string.Join(", ", found.Select((t, i) => PathOf(t) + "#" + (i + 1))));
		return null;
	}

	static string PathOf(Transform t) { return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name; }

	// The active screens (the scene's roots and NGUI objects with a component of the game) and, under them, the texts
	// of the active labels and the controls, as a tree of paths relative to the line above
	void Show()
	{
		Console.WriteLine("Scene " + Application.loadedLevelName + ", " + Time.timeSinceLevelLoad.ToString("0.0", CultureInfo.InvariantCulture) + " s");
		HashSet<UILabel> told = new HashSet<UILabel>();
		foreach (Transform root in UnityEngine.Object.FindObjectsOfType<Transform>())
			if (root.parent == null) Show(root, root.name, 0, told);
	}

	void Show(Transform t, string path, int depth, HashSet<UILabel> told)
	{
		if (!t.gameObject.activeInHierarchy) return;
		StringBuilder line = new StringBuilder();
		bool screen = t.parent == null || t.gameObject.layer == LayerMask.NameToLayer("UI");
		foreach (MonoBehaviour b in t.GetComponents<MonoBehaviour>())
		{
			if (screen && b.GetType().Assembly == typeof(MenuUI).Assembly) line.Append(" [" + b.GetType().Name + "]");
			UILabel label = b as UILabel;
			if (label != null && label.enabled && !string.IsNullOrEmpty(label.text) && !told.Contains(label)) line.Append(" " + Quote(label.text));
		}
		UIButton button = t.GetComponent<UIButton>();
		UIToggle toggle = t.GetComponent<UIToggle>();
		UIInput input = t.GetComponent<UIInput>();
		UILabel caption = button != null || toggle != null ? t.GetComponentInChildren<UILabel>() : null;
		if (caption != null && caption.gameObject != t.gameObject && !string.IsNullOrEmpty(caption.text)) told.Add(caption);
		string captionText = caption != null && told.Contains(caption) ? " " + Quote(caption.text) : "";
		if (button != null) line.Append(" (button" + (button.isEnabled ? "" : ", off") + ")" + captionText);
		if (toggle != null) line.Append(" (toggle " + (toggle.value ? "on" : "off") + ")" + (button == null ? captionText : ""));
		if (input != null) line.Append(" (input " + Quote(input.value) + ")");
		if (line.Length > 0)
		{
			Console.WriteLine(new string(' ', 2 * depth) + path + line);
			depth++;
			path = "";
		}
		foreach (Transform child in t) Show(child, path == "" ? child.name : path + "/" + child.name, depth, told);
	}

	static string Quote(string text) { return "\"" + text.Replace("\n", "\\n") + "\""; }

	// Words split at blanks; "double quotes" keep blanks in a word
	static List<string> Words(string line)
	{
		List<string> words = new List<string>();
		StringBuilder word = null;
		bool quoted = false;
		foreach (char c in (line ?? "").Trim())
		{
			if (c == '"') { quoted = !quoted; word = word ?? new StringBuilder(); }
			else if (char.IsWhiteSpace(c) && !quoted) { if (word != null) words.Add(word.ToString()); word = null; }
			else (word = word ?? new StringBuilder()).Append(c);
		}
		if (word != null) words.Add(word.ToString());
		return words;
	}

	// What the game prints while the action runs; an error of the host is printed too
	static string Capture(Action action)
	{
		TextWriter console = Console.Out;
		StringWriter printed = new StringWriter();
		Console.SetOut(printed);
		try { action(); }
		catch (Exception e) { printed.WriteLine("Host error: " + e); }
		finally { Console.SetOut(console); }
		return printed.ToString();
	}
}
