// Host setting, not part of the game: points the game's server addresses (http and https) at the server stand-in on 127.0.0.1.
using System;
using System.Net;

/// <summary>
/// Use("http://127.0.0.1:PORT") makes every http and https request that the process sends
/// through WebRequest (WebClient, WWW) go to that address instead, path and query kept: the game
/// only calls its own servers. The prefixes are registered once per process; a later Use changes
/// the target.
/// </summary>
public static class ServerAddress
{
	private static string target;
	private static bool registered;
	
	public static void Use(string url)
	{
		target = url.TrimEnd('/');
		if (!registered)
		{
			registered = true;
			// "http://" outmatches the framework's own "http:" for WebRequest.Create, while
			// CreateHttp below looks up the scheme alone and so makes the real request.
			Redirect creator = new Redirect();
			WebRequest.RegisterPrefix("http://", creator);
			WebRequest.RegisterPrefix("https://", creator);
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
