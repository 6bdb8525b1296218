// The start of WarSpace: reads the settings, starts the game and feeds it the typed commands,
// first those of the command file (echoed), then those of standard input.
using System;
using System.IO;

/// <summary>
/// Exit code 2 means bad arguments or a missing command file. Otherwise the code is 0 or 1, fixed
/// by whether Start left the game running.
/// </summary>
static class Program
{
	static int Main(string[] args)
	{
		Settings settings = Settings.Parse(args);
		if (settings == null || settings.CommandFile != null && !File.Exists(settings.CommandFile))
		{
			Console.Error.WriteLine(Settings.Usage);
			return 2;
		}
		Game game = new Game();
		Console.Write(game.Start(settings));
		int status = game.Running ? 0 : 1;
		TextReader file = settings.CommandFile != null ? File.OpenText(settings.CommandFile) : null;
		while (game.Running)
		{
			string line = file != null ? file.ReadLine() : Console.ReadLine();
			// The end of the command file hands input over to standard input instead of ending the
			// loop.
			if (line == null && file != null)
			{
				file.Close();
				file = null;
				continue;
			}
			// The end of standard input acts as a typed "quit".
			if (line == null)
				line = "quit";
			else if (file != null)
				Console.WriteLine("> " + line);
			Console.Write(game.Execute(line));
		}
		if (file != null)
			file.Close();
		return status;
	}
}
