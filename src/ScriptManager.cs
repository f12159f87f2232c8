using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

/// <summary>
/// The map's CRPL scripts by name. In the editor the sources come from the map's scripts
/// folder; they are saved into the map (WriteXML), so a finalized map carries them and a game
/// reads them back (ReadXML). Compiles are kept in GameSpace.compileCache.
/// </summary>
public class ScriptManager
{
	private SortedDictionary<string,string> scripts = new SortedDictionary<string,string>();
	
	/// <summary>
	/// The source of the named script, or null when the map has none by that name.
	/// </summary>
	public string GetScript(string name)
	{
		string source;
		return scripts.TryGetValue(name, out source) ? source : null;
	}
	
	public List<string> GetScriptNames()
	{
		return new List<string>(scripts.Keys);
	}
	
	/// <summary>
	/// In the editor, first reads every script of the map's scripts folder afresh (scripts no
	/// longer there are dropped). Then compiles every script anew, reporting the errors, and has
	/// the scripts on the units take the new compiles. Returns the number of scripts with errors.
	/// </summary>
	public int CompileAllScripts()
	{
		if(GameSpace.GetEditMode())
		{
			scripts.Clear();
			foreach(string file in FileManager.GetScripts(GameSpace.GetWorldEditorDir()))
			{
				try
				{
					scripts[Path.GetFileName(file)] = File.ReadAllText(file);
				}
				catch(System.Exception e)
				{
					Debug.Log("Could not read script " + file + ": " + e.Message);
				}
			}
		}
		
		GameSpace.instance.compileCache.Clear();
		int failed = 0;
		foreach(string name in scripts.Keys)
		{
			if(!CrplCompiler.GetCachedCompile(name).ok)
			{
				failed++;
			}
		}
		
		GameObject[] units = GameObject.FindGameObjectsWithTag("UnitTag");
		foreach(GameObject go in units)
		{
			UnitManager um = go.GetComponent<UnitManager>();
			if(um != null && um.GetCrplCores() != null)
			{
				foreach(CrplCore core in um.GetCrplCores())
				{
					core.Compile();
				}
			}
		}
		return failed;
	}
	
	public XmlNode WriteXML(XmlNode root)
	{
		XmlElement node = XMLHelper.WriteNode(root, "Scripts");
		foreach(KeyValuePair<string,string> script in scripts)
		{
			XmlElement s = XMLHelper.WriteNode(node, "Script");
			XMLHelper.WriteNode(s, "Name", script.Key);
			XMLHelper.WriteNode(s, "Source", script.Value);
		}
		return node;
	}
	
	/// <summary>
	/// Takes the scripts saved in the map. In the editor a script of the scripts folder wins over
	/// the saved one of the same name.
	/// </summary>
	public void ReadXML(XmlNode doc)
	{
		XmlNode node = doc.SelectSingleNode("/Game/Scripts");
		if(node == null)
		{
			return;
		}
		foreach(XmlNode s in node.SelectNodes("Script"))
		{
			string name = XMLHelper.ReadStringNode(s, "Name");
			if(name == null || (GameSpace.GetEditMode() && scripts.ContainsKey(name)))
			{
				continue;
			}
			scripts[name] = XMLHelper.ReadStringNode(s, "Source");
			GameSpace.instance.compileCache.Remove(name);
		}
	}
}
