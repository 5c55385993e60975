using System;
using System.IO;
using UnityEngine;

// The start: builds the scene and runs typed commands, one a line, from standard input.
// Options: --save DIR (save folder, default ~/.traingame), --seed N (random seed, default 1).
public static class Program
{
	public static int Main(string[] args)
	{
		string saveFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".traingame");
		int seed = 1;
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--save" && i + 1 < args.Length)
			{
				saveFolder = args[++i];
			}
			else if (args[i] == "--seed" && i + 1 < args.Length && int.TryParse(args[i + 1], out seed))
			{
				i++;
			}
			else
			{
				Console.Error.WriteLine("usage: Example [--save DIR] [--seed N]  (commands on standard input)");
				return 2;
			}
		}

		Host host = Host.Start(saveFolder, seed);
		string line;
		while ((line = Console.In.ReadLine()) != null)
		{
			if (line.Trim() == "quit")
			{
				break;
			}
			string output = host.Run(line);
			if (output.Length > 0)
			{
				Console.Out.Write(output);
				Console.Out.Flush();
			}
			if (EngineHost.quitRequested)
			{
				break;
			}
		}
		return 0;
	}
}
