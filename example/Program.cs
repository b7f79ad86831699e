using System;
using System.IO;

/// <summary>
/// Starts the game: loads scene Init, then runs one command a line from standard input (see Host) until
/// the input ends. The one argument, if any, is the file that keeps the player prefs.
/// </summary>
public static class Program
{
	public static void Main(string[] args)
	{
		string prefs = args.Length > 0 ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".game-playerprefs.json");
		var host = new Host(Console.Out);
		host.Start(prefs);
		string line;
		while ((line = Console.ReadLine()) != null) {
			host.Command(line);
		}
	}
}
