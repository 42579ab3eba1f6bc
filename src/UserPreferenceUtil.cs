/*
 * Keeps login and piano-connection preferences in a JSON file, UserPreference.txt, under the
 * persistent data path. Construction loads that file and seeds it from the bundled
 * ConfigFile/UserPreference text asset when it is absent. Every setter rewrites the whole file
 * through SaveData.
 */
using UnityEngine;
using System.IO;
using LitJson;

public class LoginInfo
{
    public string username;
    public string password;
}

public class PianoInfo
{
	public string connType;
}

public class UserPrefence
{
    public LoginInfo loginInfo;
    public PianoInfo pianoInfo;
}

public class UserPreferenceUtil
{
    private static string upFilename = "UserPreference.txt";
    private UserPrefence preference;
    private string pathFilename;

    public UserPreferenceUtil()
    {
        pathFilename = Application.persistentDataPath;
        pathFilename += "/" + upFilename;
        _OpenPrefFile();
    }

    private void _OpenPrefFile()
    {
        FileInfo info = new FileInfo(pathFilename);
        string text;
        // On first run the bundled default is copied to disk and also parsed directly, so no
        // read-back is needed.
        if (!info.Exists)
        {
            TextAsset txt = Resources.Load("ConfigFile/UserPreference", typeof(TextAsset)) as TextAsset;
            StreamWriter SW = info.CreateText();
            SW.Write(txt.text);
            SW.Close();
            SW.Dispose();
            text = txt.text;
        }
        else
        {
            StreamReader sr = new StreamReader(pathFilename);

            text = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();
        }
        preference = JsonMapper.ToObject<UserPrefence>(text);
		// If the JSON maps to null, the bundled default is parsed again and written over the file.
		if(preference == null)
		{
			TextAsset txt = Resources.Load("ConfigFile/UserPreference", typeof(TextAsset)) as TextAsset;
        	preference = JsonMapper.ToObject<UserPrefence>(txt.text);
    		SaveData();
		}
    }
    
	public string GetPianoConnType()
	{
		// pianoInfo and loginInfo must be present in the JSON, since the getters and setters
		// dereference them directly.
		return preference.pianoInfo.connType;
	}

	public void SetPianoConnType(string type)
	{
		preference.pianoInfo.connType = type;
		SaveData();
	}
	
	public void SetUserInfo(string name,string password)
    {
        preference.loginInfo.username = name;
        preference.loginInfo.password = password;
        SaveData();
    }

    public LoginInfo GetUserInfo()
    {
        return preference.loginInfo;
    }
    
    public void SaveData()
    {
        string txt = JsonMapper.ToJson(preference);

        FileInfo info = new FileInfo(pathFilename);
        if (info.Exists)
        {
            // The old file is removed and recreated, so the new text never ends with leftovers
            // from a longer version.
            info.Delete();
        }
        info = new FileInfo(pathFilename);
        StreamWriter SW = info.CreateText();
        SW.Write(txt);
        SW.Close();
        SW.Dispose();
    }
}
