// The start: does the host's part and no more. It boots the stand-in with the mod (through the
// repo's everest.yaml) and this folder's Content, opens the overworld at chapter select, then reads
// one command a line and prints what the screen shows after each: a button pressed for one frame
// (left, right, up, down, confirm, cancel, pause), "wait N" frames, "dash <direction>" (up, down,
// left, right or two of them, as "upright"), and "die".
// Usage: dotnet run --project example -- [save folder]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Celeste;
using Celeste.Mod;
using Microsoft.Xna.Framework;
using Monocle;

public static class Host
{
	public static void Boot(string saveFolder)
	{
		UserIO.SavePath = saveFolder;
		string root = AppContext.BaseDirectory;
		while (!File.Exists(Path.Combine(root, "everest.yaml")))
			root = Path.GetDirectoryName(root);
		Everest.Boot(root, Path.Combine(root, "example", "Content"));
		Engine.Scene = new Overworld(Overworld.StartMode.MainMenu);
		Frame();
	}

	public static void Frame()
	{
		Engine.Update();
		ActiveFont.Drawn.Clear();
		Engine.Render();
	}

	public static string Run(string command)
	{
		string[] words = command.Trim().ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries);
		switch (words[0])
		{
			case "wait":
				for (int i = int.Parse(words[1]); i > 0; i--)
					Frame();
				break;
			case "dash":
				string way = words[1];
				Input.Aim = new Vector2(way.Contains("left") ? -1 : way.Contains("right") ? 1 : 0, way.Contains("up") ? -1 : way.Contains("down") ? 1 : 0);
				Press(Input.Dash);
				break;
			case "die":
				Engine.Scene.Tracker.GetEntity<Player>()?.Die(Vector2.Zero);
				Frame();
				break;
			default:
				Press(words[0] switch
				{
					"left" => Input.MenuLeft,
					"right" => Input.MenuRight,
					"up" => Input.MenuUp,
					"down" => Input.MenuDown,
					"confirm" => Input.MenuConfirm,
					"cancel" => Input.MenuCancel,
					"pause" => Input.Pause,
					_ => throw new ArgumentException("unknown command: " + command)
				});
				break;
		}
		return Screen();
	}

	private static void Press(VirtualButton button)
	{
		button.Pressed = true;
		Frame();
		foreach (VirtualButton each in Input.Buttons)
			each.Pressed = false;
	}

	/// <summary>The strings drawn in the last frame, in drawing order; single characters drawn one
	/// after another on one line (digits, letters drawn one at a time) read as one word.</summary>
	public static string Screen()
	{
		List<string> words = new();
		Vector2 last = new Vector2(float.NaN);
		bool joining = false;
		foreach ((string text, Vector2 at) in ActiveFont.Drawn)
		{
			bool join = joining && text.Length == 1 && Math.Abs(at.Y - last.Y) < 4 && at.X > last.X;
			if (join)
				words[^1] += text;
			else
				words.Add(text);
			joining = text.Length == 1;
			last = at;
		}
		return string.Join(" | ", words);
	}

	public static void Main(string[] args)
	{
		Boot(args.Length > 0 ? args[0] : "Saves");
		Console.WriteLine(Screen());
		string line;
		while ((line = Console.ReadLine()) != null)
			if (line.Trim().Length > 0 && !line.StartsWith('#'))
				Console.WriteLine($"> {line}\n{Run(line)}");
	}
}
