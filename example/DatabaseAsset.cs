using System.IO;
using Newtonsoft.Json;
using UnityEngine;

// The engine's part of loading the Database asset: a new Database with its serialized fields filled
// from Assets/Database/Database.json. Art (sprites, prefabs, clips) is not in the file and stays null.
public static class DatabaseAsset
{
    public const string Path = "Assets/Database/Database.json";

    public static Database Load()
    {
        Database db = new Database();
        db.name = "Database";
        JsonConvert.PopulateObject(File.ReadAllText(Application.dataPath + "/../" + Path), db);
        return db;
    }
}
