// The host's command line: Host --server URL [--data DIR]. It starts the game against the
// server, then reads input lines from stdin, one a line:
//   tap PATH          the click NGUI's UICamera sends to the object at that hierarchy path
//   type PATH TEXT    the text typed into the UIInput at PATH (as typed, empty when none), submitted
//   alert BUTTON      a tap on that button of the platform alert on screen
//   touch X Y         a finger touching the screen at that point (pixels from the bottom left), e.g. a board fixture
//   drag X1 Y1 X2 Y2  a finger landing at one point, moving to the other and lifting there
//   wait SECONDS      runs frames for that much game time
//   show              the active scene, the open popups, the board's fixtures and the point to touch each,
//                     and each visible label's text
//   quit              ends the game (as does the end of the input)
using System;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		string server = null, data = null;
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			switch (args[i])
			{
				case "--server": server = args[i + 1]; break;
				case "--data": data = args[i + 1]; break;
				default: return Usage("Unknown option " + args[i]);
			}
		}
		if (server == null)
			return Usage("--server is required");
		if (!server.EndsWith("/"))
			server += "/";

		GameHost host = new GameHost(null, data);
		host.Start(server);
		string line;
		while (!host.QuitRequested && (line = Console.ReadLine()) != null)
		{
			line = line.TrimStart();
			int space = line.IndexOf(' ');
			string command = space < 0 ? line.TrimEnd() : line.Substring(0, space);
			// What follows the command, its end as typed (type's text may be empty or end in spaces).
			string typed = space < 0 ? "" : line.Substring(space + 1).TrimStart();
			string rest = typed.Trim();
			switch (command)
			{
				case "":
					break;
				case "tap":
					Report(host.Tap(rest), "no active object at " + rest);
					break;
				case "type":
					// "type PATH" alone types an empty text.
					Report(host.Type(typed) || host.Type(typed + " "), "no active UIInput in " + rest);
					break;
				case "alert":
					Report(host.ClickAlert(rest), "no alert on screen");
					break;
				case "touch":
				case "drag":
					float[] numbers = Numbers(rest);
					if (command == "touch" && numbers != null && numbers.Length == 2)
						host.Touch(new Vector2(numbers[0], numbers[1]));
					else if (command == "drag" && numbers != null && numbers.Length == 4)
						host.Drag(new Vector2(numbers[0], numbers[1]), new Vector2(numbers[2], numbers[3]));
					else
						Console.WriteLine("? touch X Y | drag X1 Y1 X2 Y2");
					break;
				case "wait":
					float seconds;
					if (float.TryParse(rest, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds))
						host.RunSeconds(seconds);
					else
						Console.WriteLine("? wait SECONDS");
					break;
				case "show":
					Console.Write(host.Show());
					break;
				case "quit":
					host.Quit();
					return 0;
				default:
					Console.WriteLine("? tap PATH | type PATH TEXT | alert BUTTON | touch X Y | drag X1 Y1 X2 Y2 | wait SECONDS | show | quit");
					break;
			}
		}
		host.Quit();
		return 0;
	}

	/// <summary>The numbers of a line, or null when one is no number.</summary>
	static float[] Numbers(string text)
	{
		string[] parts = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		float[] numbers = new float[parts.Length];
		for (int i = 0; i < parts.Length; i++)
			if (!float.TryParse(parts[i], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out numbers[i]))
				return null;
		return numbers;
	}

	static void Report(bool done, string failure)
	{
		Console.WriteLine(done ? "ok" : "? " + failure);
	}

	static int Usage(string message)
	{
		Console.Error.WriteLine(message);
		Console.Error.WriteLine("usage: Host --server http://127.0.0.1:PORT/ [--data DIR]");
		return 2;
	}
}
