/*
 * RetrieveScores posts a scores query for a map GUID and starts a coroutine that waits for the
 * reply, parses it into ScoreEntry rows and replaces the list. DoEmbeddedScoreWindow, called from
 * the host window's GUI code, draws a retrieving, error, empty or ranked state from the fields the
 * coroutine sets. A reply for a GUID that is no longer current is dropped, so only the latest
 * request updates the view.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The scores of one map, fetched from the map server (queryMaps.php, query "scores": one line
/// per score, "user TAB group TAB score TAB ticks", best first) and listed in a box drawn inside
/// another window.
/// </summary>
public class ScoreViewerManager : MonoBehaviour
{
	public class ScoreEntry
	{
		public string user;
		public string group;
		public int score;
		public int ticks;
	}
	
	private string guid;
	private bool retrieving = false;
	private string error = null;
	private List<ScoreEntry> scores = new List<ScoreEntry>();
	private Vector2 scrollPos = Vector2.zero;
	
	public void RetrieveScores(string guid)
	{
		this.guid = guid;
		// The list and error are cleared before the request is sent, so an old result never shows
		// under the new GUID.
		scores = new List<ScoreEntry>();
		error = null;
		retrieving = true;
		StartCoroutine(RetrieveScoresCo(guid));
	}
	
	IEnumerator RetrieveScoresCo(string guid)
	{
		string url = "http://mapserver.example/creeperworld3/queryMaps.php";
		
		WWWForm form = new WWWForm();
		form.AddField("query", "scores");
		form.AddField("guid", guid);
		
		WWW www = new WWW(url, form);
		
		yield return www;
		
		// A newer request replaces this one.
		if(guid != this.guid)
		{
			// retrieving stays true here, because the newer request's coroutine clears it when it
			// finishes.
			yield break;
		}
		
		if(www.error != null && www.error != string.Empty)
		{
			error = www.error;
		}
		else
		{
			List<ScoreEntry> list = new List<ScoreEntry>();
			foreach(string line in www.text.Split('\n'))
			{
				// Lines with fewer than four fields, such as the empty one after a trailing
				// newline, are skipped. Lines whose score or ticks are not integers are skipped as
				// well.
				string[] parts = line.TrimEnd('\r').Split('\t');
				if(parts.Length < 4)
				{
					continue;
				}
				ScoreEntry e = new ScoreEntry();
				e.user = parts[0];
				e.group = parts[1];
				if(!int.TryParse(parts[2], out e.score) || !int.TryParse(parts[3], out e.ticks))
				{
					continue;
				}
				list.Add(e);
			}
			scores = list;
		}
		retrieving = false;
	}
	
	public void DoEmbeddedScoreWindow(int width)
	{
		GUILayout.BeginVertical(GUI.skin.box, GUILayout.Width(width));
		GUILayout.Label("Scores");
		if(retrieving)
		{
			GUILayout.Label("Retrieving Scores...");
		}
		else if(error != null)
		{
			GUILayout.Label("Error: " + error);
		}
		else if(scores.Count == 0)
		{
			GUILayout.Label("No Scores");
		}
		else
		{
			scrollPos = GUILayout.BeginScrollView(scrollPos);
			int rank = 1;
			foreach(ScoreEntry e in scores)
			{
				GUILayout.BeginHorizontal();
				GUILayout.Label(rank + ".", GUILayout.Width(30));
				string who = e.user;
				if(e.group != null && e.group != string.Empty)
				{
					who += " [" + e.group + "]";
				}
				GUILayout.Label(who);
				GUILayout.FlexibleSpace();
				GUILayout.Label(e.score.ToString(), GUILayout.Width(70));
				// Ticks are divided by 30 before formatting, so 900 ticks are shown as 30.
				GUILayout.Label(GameSpace.GetTimeString(e.ticks / 30f), GUILayout.Width(80));
				GUILayout.EndHorizontal();
				rank++;
			}
			GUILayout.EndScrollView();
		}
		GUILayout.EndVertical();
	}
}
