// Host setting, not part of the game: points the game's server addresses (http and https) at the server stand-in on 127.0.0.1.
using System;
using System.Net;

/// <summary>
/// Use("http://127.0.0.1:PORT") makes every request that the game's code sends through
/// WebRequest (WebClient, WWW) to one of its servers go to that address instead, path and query
/// kept. The prefixes are registered once per process; a later Use changes the target.
/// </summary>
public static class ServerAddress
{
	private static readonly string[] Hosts = { "daltador.com", "mapserver.example", "maps.example" };
	
	private static string target;
	private static bool registered;
	
	public static void Use(string url)
	{
		target = url.TrimEnd('/');
		if (!registered)
		{
			registered = true;
			Redirect creator = new Redirect();
			foreach (string host in Hosts)
			{
				WebRequest.RegisterPrefix("http://" + host + "/", creator);
				WebRequest.RegisterPrefix("https://" + host + "/", creator);
			}
		}
	}
	
	private class Redirect : IWebRequestCreate
	{
		public WebRequest Create(Uri uri)
		{
			return WebRequest.CreateHttp(target + uri.PathAndQuery);
		}
	}
}
