// Stand-in of the game's servers (not the real ones): the command line that runs MapServer until stopped.
using System;
using System.Threading;

namespace StandInServer
{
	public static class Program
	{
		/// <summary>
		/// Server.exe DATA-FOLDER [--port N] [--version V]
		/// </summary>
		public static int Main(string[] args)
		{
			string dataDir = null;
			int port = 8080;
			string version = null;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--port" && i + 1 < args.Length)
				{
					port = int.Parse(args[++i]);
				}
				else if (args[i] == "--version" && i + 1 < args.Length)
				{
					version = args[++i];
				}
				else if (dataDir == null && !args[i].StartsWith("--"))
				{
					dataDir = args[i];
				}
				else
				{
					dataDir = null;
					break;
				}
			}
			if (dataDir == null)
			{
				Console.Error.WriteLine("usage: Server.exe DATA-FOLDER [--port N] [--version V]");
				return 2;
			}
			MapServer server = new MapServer(dataDir, port);
			if (version != null)
			{
				server.Version = version;
			}
			server.Start();
			Console.WriteLine("Serving " + dataDir + " at " + server.Url);
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
