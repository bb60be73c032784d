/*
 * Drives the level scene's UI: pause, restart, next level, return to menu, reward ads and sound
 * toggles, and it formats times for LevelManager. Each scene change plays the windows'
 * "GUI_WindowOut" animation, then a coroutine loads the scene after 0.5 s. WaitForSeconds uses
 * scaled time, so Restart, BackToMenu and UnpauseGame set Time.timeScale back to 1 before they
 * wait. Pausing sets it to 0 only after its own wait.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using EasyMobile;

public class LevelUI : MonoBehaviour
{
    public static LevelUI Instance;

    public GameObject InGame;

    public Animation Pause, EndGame;

    [Header("Backgrounds")]
    public GameObject[] Backgrounds;

    [Header("In Game")]
    public Text TimeDisplay;
    public Text CountDown;
    public Animation CountDownAnimation;

    [Header("Pause")]
    public GameObject MusicOn;
    public GameObject MusicOff;

    public GameObject SoundOn;
    public GameObject SoundOff;

    [Header("End Game")]
    public GameObject VideoAdBaner;
    public Text BloodCellsAmount;
    public Text CompletionTime;
    public GameObject[] Stars;
    public GameObject[] GotStars;

    [Header("Buttons")]
    public Button[] Buttons;

    private bool _paused;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        if (SgLib.SoundManager.Instance)
        {
            SoundOn.SetActive(!SgLib.SoundManager.Instance.IsMuted());
            SoundOff.SetActive(SgLib.SoundManager.Instance.IsMuted());
            MusicOn.SetActive(!SgLib.SoundManager.Instance.IsMusicOff());
            MusicOff.SetActive(SgLib.SoundManager.Instance.IsMusicOff());
        }

        // Chapters hold 12 levels each, so level 13 gives chapter 1; Backgrounds needs one entry
        // per chapter.
        int chapter = LevelManager.CurrentLevel.Level / 12;
        foreach (var item in Backgrounds)
        {
            item.SetActive(false);
        }
        Backgrounds[chapter].SetActive(true);
    }

    public void PauseGame()
    {
        Pause.gameObject.SetActive(true);
        _paused = true;
        // The pause window opens at normal speed, and time freezes only after the wait.
        StartCoroutine(WaitForPause());
    }

    public void UnpauseGame()
    {
        _paused = false;
        Time.timeScale = 1f;
        // timeScale is restored first so this animation and the wait can run.
        Pause.Play("GUI_WindowOut");
        StartCoroutine(WaitForUnpause());
    }

    public void Restart()
    {
        _paused = false;
        Time.timeScale = 1f;
        PlayerController.Instance.DisablePlayer();
        Pause.Play("GUI_WindowOut");
        EndGame.Play("GUI_WindowOut");
        StartCoroutine(WaitForRestart());
    }

    public void NextLevel()
    {
        int currentLevel = LevelManager.CurrentLevel.Level;
        // The last level and chapter-closing levels (11, 23, ...) return to the menu instead of
        // loading the next scene.
        if (currentLevel == LevelManager.LevelsAmount - 1)
        {
            BackToMenu(false);
        }
        else if((currentLevel + 1) % 12 == 0)
        {
            BackToMenu(false);
        }
        else if (!GameSaver.IsLevelUnlocked(currentLevel + 1))
        {
            return;
        }
        else
        {
            Pause.Play("GUI_WindowOut");
            EndGame.Play("GUI_WindowOut");
            StartCoroutine(WaitForNextLevel());
        }
        
    }

    public void BackToMenu(bool characters)
    {
        _paused = false;
        Time.timeScale = 1f;
        PlayerController.Instance.DisablePlayer();
        Pause.Play("GUI_WindowOut");
        EndGame.Play("GUI_WindowOut");
        StartCoroutine(WaitToMenu(characters));
    }

    public void WatchAd()
    {
        if (!AppLovin.IsIncentInterstitialReady(null))
        {
            return;
        }
        // LevelManager.OnWatchAdCompleted pays the reward and unsubscribes itself.
        AdsManager.instance.success += LevelManager.CurrentLevel.OnWatchAdCompleted;
        // Assigning null drops any failure handlers left from earlier ads.
        AdsManager.instance.fail = null;
        AdsManager.instance.ShowRewardAds(false);
    }

    public void ToggleMusic()
    {
        SgLib.SoundManager.Instance.ToggleMusic();
    }

    public void ToggleAudio()
    {
        SgLib.SoundManager.Instance.ToggleMute();
    }

    public static string ToClockTime(int t)
    {
        // Example: 125 gives "02:05"; minutes are not wrapped into hours, so 3725 gives "62:05".
        int minutes = t / 60;
        int seconds = t % 60;

        string mins = minutes.ToString();
        string sec = seconds.ToString();
        if (minutes < 10)
        {
            mins = $"0{minutes}";
        }
        if (seconds < 10)
        {
            sec = $"0{sec}";
        }

        return $"{mins}:{sec}";
    }

    private IEnumerator WaitForRestart()
    {
        yield return new WaitForSeconds(0.5f);
        Time.timeScale = 1f;
        // Level + 1 is the current build index, so this reloads the same level.
        SceneManager.LoadScene(LevelManager.CurrentLevel.Level + 1);
    }

    private IEnumerator WaitToMenu(bool characters)
    {
        yield return new WaitForSeconds(0.5f);
        // The flag reaches the menu through a static, because this scene is about to be replaced.
        MainMenu.CharacterSelectionAtStart = characters;
        SceneManager.LoadScene(0);
    }

    private IEnumerator WaitForNextLevel()
    {
        yield return new WaitForSeconds(0.5f);
        // The next level's build index is Level + 2.
        SceneManager.LoadScene(LevelManager.CurrentLevel.Level + 2);
    }

    private IEnumerator WaitForPause()
    {
        yield return new WaitForSeconds(0.5f);
        // A resume, restart or menu tap within the 0.5 s cancels the pause.
        if (_paused)
        {
            Time.timeScale = 0f;
        }
    }

    private IEnumerator WaitForUnpause()
    {
        yield return new WaitForSeconds(0.5f);
        // The window is hidden only after its window-out animation has had time to play.
        Pause.gameObject.SetActive(false);
    }
}
