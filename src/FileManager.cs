/*
 * Builds the game's folder paths under the user's Documents folder, or under a custom root when
 * GameSettings asks for one, and lists, reads or writes the files kept there. GetBaseDataDir is
 * the root for most paths. It is recomputed on every call, so a settings change affects later
 * calls. Many helpers create their folder before returning. CreateWorldEditorDirectory,
 * CreateScript, DeleteScript, GetKey and SaveKey catch their exceptions and return null or false
 * where they return anything.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class FileManager {
	
	public static void MigrateToLowerCase(){
		// The Documents folder is renamed first, so the lowercase path in the second call finds
		// the folder that was just renamed.
		RenameDir(GetDocumentsDir(), "CreeperWorld3");
		RenameDir(GetDocumentsDir() + "creeperworld3/", "ColonialSpace");
	}
	
	private static void RenameDir(string path, string dir){
		try {
			string[] matches = Directory.GetDirectories(path, dir);
			// The EndsWith check is case-sensitive, so a folder that is already lowercase is left
			// alone. Both moves go through an intermediate name, so neither is a case-only rename.
			if(matches.Length > 0 && matches[0].EndsWith(dir)){
				Directory.Move(path + dir, path + dir + "_tmptmptmp");
				Directory.Move(path + dir + "_tmptmptmp", path + dir.ToLower());					
			 }
		}catch(System.Exception e) {
			Debug.Log ("RenameDir Error");
			Debug.Log (e.ToString());
		}
	}
		
	public static string GetDataDir(){
		string dataDir = GetBaseDataDir () + "/data/";
        if (!Directory.Exists(dataDir))
        {
            Directory.CreateDirectory(dataDir);
        }
		return dataDir;	
	}
	
	public static string GetBaseDataDir(){
		string sp;
		if(GameSettings.useCustomDataPath){
			sp =GameSettings.customDataPath.Trim() + "/creeperworld3/" ;
		} else {
			sp = GetDocumentsDir() + "creeperworld3/";
		}
		if(sp == null || sp == string.Empty){
			sp = GetDocumentsDir() + "creeperworld3/";
		
			if (!Directory.Exists(sp)){
				Directory.CreateDirectory(sp);
			}	
		}
		
		// If the chosen folder cannot be created, the error is logged and the Documents location
		// is used instead. A failure there propagates to the caller.
		try{
			if(!Directory.Exists(sp)){
				Directory.CreateDirectory(sp);
			}			
		} catch(System.Exception e){
			Debug.Log (sp);
			Debug.Log(e.StackTrace);
			
			sp = GetDocumentsDir() + "creeperworld3/";
		
			if (!Directory.Exists(sp)){
				Directory.CreateDirectory(sp);
			}	
		}
		return sp;
	}	
		
	public static string GetAppDataDir(){
		// This folder sits under the per-user application data folder and ignores the custom data
		// path.
		string appDataDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "/creeperworld3/";
        if (!Directory.Exists(appDataDir))
        {
            Directory.CreateDirectory(appDataDir);
        }
		return appDataDir;		
	}

    public static string GetDocumentsDir()
    {
        string dir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + "/";
        if (!Directory.Exists(dir))
        {
            Directory.CreateDirectory(dir);
        }
        return dir;
    }

    public static string GetFinalizedDir()
    {
        return GetBaseDataDir() + "Finalized/";
    }

    public static string[] GetFinalizedFiles()
    {
        string dir = FileManager.GetFinalizedDir();
        // Only subfolders holding a .cw3 file named after themselves are listed:
        // Finalized/Map1/Map1.cw3 is returned, and a folder without such a file is skipped.
        Directory.CreateDirectory(dir);
        string[] folders = Directory.GetDirectories(dir);
        List<string> files = new List<string>();
        foreach (string folder in folders)
        {
            string fileName = Path.GetFileName(folder);
            string file = FileManager.GetFinalizedDir() + fileName + "/" + fileName + ".cw3";
            if (File.Exists(file))
            {
                files.Add(file);
            }
        }
        return files.ToArray();
    }

	public static string GetColonialSpaceDir(){		
		string dir = GetBaseDataDir() + "colonialspace/";
		Directory.CreateDirectory(dir);
		return dir;
	}
	
	public static string GetExportsBaseDir(){
		return GetBaseDataDir() + "Exports/";
	}	

    public static string GetWorldEditorBaseDir()
    {
        return GetBaseDataDir() + "WorldEditor/";
    }

    public static string[] GetWorldEditorDirectories()
    {
        string dir = FileManager.GetWorldEditorBaseDir();
        Directory.CreateDirectory(dir);
        string[] folders = Directory.GetDirectories(dir);
        return folders;
    }

    public static string CreateWorldEditorDirectory(string name)
    {        
        // The name is appended as given. An existing folder is returned without error, and a
        // folder that cannot be created gives null.
        string directory = FileManager.GetWorldEditorBaseDir() + name;
        try
        {
            Directory.CreateDirectory(directory);
        }
        catch (System.Exception)
        {
            return null;
        }
        return directory;            
    }

    public static string GetWorldEditorSaveFile(string dir)
    {
        return dir + "/save.cw3";
    }

    public static string GetScriptsDir(string dir)
    {
        return dir + "/scripts/";
    }

    public static string[] GetScripts(string dir, bool onlyNames = false)
    {
        string scriptsDir = GetScriptsDir(dir);
        Directory.CreateDirectory(scriptsDir);
        string[] files = Directory.GetFiles(scriptsDir);
        if (onlyNames)
        {
            // With onlyNames, the full paths are replaced in place by bare file names.
            for (int i = 0; i < files.Length; i++)
            {
                files[i] = Path.GetFileName(files[i]);
            }
        }
        return files;
    }

    public static bool CreateScript(string dir, string scriptName, string scriptContents)
    {
        try
        {
            string scriptsDir = GetScriptsDir(dir);
            Directory.CreateDirectory(scriptsDir);
            // An existing script with the same name is overwritten.
            File.WriteAllText(scriptsDir + "/" + scriptName, scriptContents);
            return true;
        }
        catch (System.Exception)
        {
            return false;
        }
    }

    public static bool DeleteScript(string fullPath)
    {
        try
        {
            File.Delete(fullPath);
            return true;
        }
        catch (System.Exception)
        {

        }
        return false;
    }

    public static string GetScreenShotFileName()
    {        
        string dir = FileManager.GetBaseDataDir() + "Screenshots/";
        Directory.CreateDirectory(dir);
        // The result is one past the highest number found after the first underscore. With
        // cw3ss_3.jpg and cw3ss_7.jpg present, the new name ends in cw3ss_8.jpg. Names whose
        // number does not parse are skipped by the empty catch.
        string[] files = Directory.GetFiles(dir, "*.jpg");
        int highest = 0;
        foreach (string file in files)
        {
            try
            {
                string[] parts = Path.GetFileName(file).Split(new char[] { '.' });
                if (parts.Length > 0)
                {
                    string[] nameParts = parts[0].Split(new char[] { '_' });
                    if (nameParts.Length > 1)
                    {
                        int number = int.Parse(nameParts[1]);
                        if (number > highest)
                        {
                            highest = number;
                        }
                    }                    
                }
            }
            catch (System.Exception)
            {

            }
        }
		string path = FileManager.GetBaseDataDir() + "Screenshots/cw3ss_" + (highest + 1) + ".jpg";
		Debug.Log(path);
        return path;
    }

    public static string GetKeyFile()
    {
        return GetAppDataDir() + "keydata.dat";
    }

    public static string GetKey()
    {
        try
        {
            // A missing or unreadable key file gives null.
            return File.ReadAllText(GetKeyFile());
        }
        catch (System.Exception)
        {
            return null;
        }
    }

    public static void SaveKey(string key)
    {
        try
        {
            // Write failures are ignored.
            File.WriteAllText(GetKeyFile(), key);
        }
        catch (System.Exception)
        {

        }
    }
}
