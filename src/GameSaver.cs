using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// The player's progress: best stars per level, points and unlocked chapters.
/// </summary>
[Serializable]
public class SaveData
{
    public int[] LevelsData;
    public int UnlockedChapters;
    public int Points;

    public int TotalStars => LevelsData.Sum();
}

/// <summary>
/// Keeps CurrentSave in a file in Application.persistentDataPath; it is read on first use.
/// </summary>
public static class GameSaver
{
    private static SaveData _currentSave;

    private static string SavePath => Path.Combine(Application.persistentDataPath, "save.xml");

    public static SaveData CurrentSave
    {
        get
        {
            if (_currentSave == null)
            {
                Load();
            }
            return _currentSave;
        }
    }

    /// <summary>
    /// Reads the save file, or starts a fresh save with one entry a level when there is none.
    /// </summary>
    public static void Load()
    {
        if (!File.Exists(SavePath))
        {
            _currentSave = new SaveData { LevelsData = new int[LevelManager.LevelsAmount] };
            return;
        }
        using (FileStream file = File.OpenRead(SavePath))
        {
            _currentSave = (SaveData)new XmlSerializer(typeof(SaveData)).Deserialize(file);
        }
    }

    public static void Save()
    {
        Directory.CreateDirectory(Application.persistentDataPath);
        using (FileStream file = File.Create(SavePath))
        {
            new XmlSerializer(typeof(SaveData)).Serialize(file, CurrentSave);
        }
    }

    /// <summary>
    /// The first level is always open; any other once the level before it has a star.
    /// </summary>
    public static bool IsLevelUnlocked(int level)
    {
        return level == 0 || CurrentSave.LevelsData[level - 1] > 0;
    }
}
