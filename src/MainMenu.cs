using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The menu scene: fills the level tiles and opens a level's scene.
/// </summary>
public class MainMenu : MonoBehaviour
{
    public static MainMenu Instance;

    /// <summary>
    /// Set by LevelUI when leaving a level, so the menu opens on the character selection.
    /// </summary>
    public static bool CharacterSelectionAtStart;

    public LevelButton[] Levels;

    public GameObject CharacterSelection;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        foreach (LevelButton level in Levels)
        {
            level.Init();
        }
        if (CharacterSelectionAtStart)
        {
            CharacterSelection.SetActive(true);
        }
    }

    public void PlayLevel(int level)
    {
        SceneManager.LoadScene(level + 1);
    }
}
