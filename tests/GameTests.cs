/*
 * xUnit tests that drive the game through the stub engine and check UI objects, the save and the
 * lines the stubs print. Each test's constructor sends console output to a buffer, points the save
 * at a fresh temporary folder and starts the menu scene. Begin resets the save and optionally
 * gives the first levels stars, and Play loads a level scene, runs a frame so its scripts start
 * and optionally begins play. Scenes.Wait then advances time frame by frame. Parallel runs are
 * turned off because engine state, the Instance fields, the save and Console.Out are all static.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    /// <summary>
    /// Collects what the stubs print, so tests can look for lines such as the Perfect achievement
    /// or an interstitial.
    /// </summary>
    private readonly StringWriter _output = new StringWriter();

    /// <summary>A new game as the example starts it, with a save of its own holding these stars.</summary>
    public GameTests()
    {
        Console.SetOut(_output);
        // A new folder per test means no save file exists, so GameSaver.Load starts a fresh save.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        // Frame multiplies the frame time by timeScale, so a value left changed by an earlier test
        // would alter this test's timing.
        Time.timeScale = 1f;
        Begin(36);
    }

    /// <summary>
    /// The save is reset after Start builds the menu, and the stars are copied over the first
    /// levels, so Begin(3, 3) gives level 0 three stars; the frame then runs the menu scripts'
    /// Start, which lets the tiles read that save.
    /// </summary>
    private static void Begin(int levels, params int[] stars)
    {
        Scenes.Start(levels);
        GameSaver.Load();
        stars.CopyTo(GameSaver.CurrentSave.LevelsData, 0);
        EngineHost.Frame();
    }

    /// <summary>
    /// LoadScene outside a frame loads level + 1 at once; the first frame runs Start on its
    /// scripts, and InitGame plus a second frame begins play.
    /// </summary>
    private static LevelUI Play(int level, bool start = true)
    {
        SceneManager.LoadScene(level + 1);
        EngineHost.Frame();
        if (start)
        {
            LevelManager.CurrentLevel.InitGame();
            EngineHost.Frame();
        }
        return LevelUI.Instance;
    }

    private static int Scene => SceneManager.GetActiveScene().buildIndex;

    private static int Shown(GameObject[] items) => items.Count(x => x.activeInHierarchy);

    [Fact]
    public void LevelSelectShowsTheSaveAndLoadsATappedLevel()
    {
        // Three levels, with level 0 holding three stars.
        Begin(3, 3);
        LevelButton[] tiles = MainMenu.Instance.Levels;
        Scenes.LevelsPanel.SetActive(true);
        Func<int> stars = () => Shown(tiles[0].Stars.Select(x => x.gameObject).ToArray());
        // The stars appear one at a time: 0.05 s is 3 frames and gives 1 star, 4 more frames give
        // 2, then 7 more give 3.
        Scenes.Wait(0.05f);
        Assert.Equal(1, stars());
        Scenes.Wait(0.07f);
        Assert.Equal(2, stars());
        Scenes.Wait(0.12f);
        Assert.Equal(3, stars());
        Assert.Equal(new[] { "1", "2", "3" }, tiles.Where(x => x.gameObject.activeInHierarchy).Select(x => x.LevelIndex.text));
        // Level 1 is open because level 0 has a star, and level 2 is locked because level 1 has
        // none.
        Assert.Equal(new[] { true, false }, new[] { tiles[1].Enabled.activeSelf, tiles[2].Enabled.activeSelf });
        tiles[1].PlayLevel();
        Assert.Equal(2, Scene);
    }

    [Fact]
    public void PlayStartsAtOnceOrAfterTheEndlessCountdown()
    {
        // Level 0 in levels mode plays at once, so 3.5 s later the timer shows 00:03.
        LevelUI ui = Play(0);
        Scenes.Wait(3.5f);
        Assert.Equal("00:03", ui.TimeDisplay.text);
        Assert.True(PlayerController.Instance.enabled);

        Scenes.Endless = true;
        // Level 12 in endless mode shows the second background, and the countdown reaches 0 after
        // 3 s while the player is still off; 0.4 s later the player is on.
        ui = Play(12);
        Assert.True(ui.Backgrounds[1].activeSelf);
        Scenes.Wait(3f);
        Assert.Equal("0", ui.CountDown.text);
        Assert.False(PlayerController.Instance.enabled);
        Scenes.Wait(0.4f);
        Assert.True(PlayerController.Instance.enabled);
    }

    [Fact]
    public void FinishShowsAndKeepsTheBestResult()
    {
        LevelUI ui = Play(0);
        Enumerable.Range(0, 3).ToList().ForEach(x => LevelManager.CurrentLevel.AddPoint());
        Scenes.Wait(2f);
        LevelManager.CurrentLevel.EndGame(true);
        Scenes.Wait(1f);
        // Three points collected over 2 s give 3/3 and 00:02, and both the completion time and the
        // timer show 00:02.
        Assert.Equal(new[] { "3/3", "00:02", "00:02" }, new[] { ui.BloodCellsAmount.text, ui.CompletionTime.text, ui.TimeDisplay.text });
        Assert.Equal(3, Shown(ui.Stars));
        Assert.False(PlayerController.Instance.enabled);
        Assert.Contains("achievement Perfect", _output.ToString());

        // A second, pointless run of level 0 shows 2 stars, but the saved best stays 3.
        ui = Play(0);
        LevelManager.CurrentLevel.EndGame(true);
        Assert.Equal(2, Shown(ui.Stars));
        Assert.Equal(3, GameSaver.CurrentSave.LevelsData[0]);

        Scenes.Endless = true;
        Play(1);
        Scenes.Wait(3.5f);
        LevelManager.CurrentLevel.AddPoint();
        // An endless loss hides the next button and saves no stars for level 1, yet its point is
        // kept: 3 from the first run plus 1 gives 4.
        LevelManager.CurrentLevel.EndGame(false);
        Assert.False(Scenes.NextButton.gameObject.activeSelf);
        Assert.Equal(0, GameSaver.CurrentSave.LevelsData[1]);
        Assert.Equal(4, GameSaver.CurrentSave.Points);
        Scenes.Endless = true;
        Play(1);
        Scenes.Wait(3.5f);
        LevelManager.CurrentLevel.AddPoint();
        // An endless win adds its one point too, giving 5.
        LevelManager.CurrentLevel.EndGame(true);
        Assert.Equal(5, GameSaver.CurrentSave.Points);
    }

    [Fact]
    public void RewardedAdAddsTheRunsPointsOnce()
    {
        LevelUI ui = Play(0);
        LevelManager.CurrentLevel.AddPoint();
        LevelManager.CurrentLevel.AddPoint();
        LevelManager.CurrentLevel.EndGame(true);
        Assert.True(ui.VideoAdBaner.activeSelf);
        ui.WatchAd();
        // success is invoked a second time; 4 points means the run's 2 plus a single reward of 2,
        // and reloading the file shows the total was saved.
        AdsManager.instance.success?.Invoke();
        Assert.False(ui.VideoAdBaner.activeSelf);
        GameSaver.Load();
        Assert.Equal(4, GameSaver.CurrentSave.Points);
    }

    [Fact]
    public void PauseStopsTimeAndResumeRestartsIt()
    {
        LevelUI ui = Play(0);
        Scenes.Wait(1.2f);
        ui.PauseGame();
        // Pausing leaves Time.timeScale at 1, yet the timer stands still between 0.6 s and 2.6 s
        // after the pause.
        Assert.Equal(1f, Time.timeScale);
        Scenes.Wait(0.6f);
        string shown = ui.TimeDisplay.text;
        Scenes.Wait(2f);
        Assert.Equal(shown, ui.TimeDisplay.text);
        ui.UnpauseGame();
        Scenes.Wait(0.6f);
        Assert.False(ui.Pause.gameObject.activeSelf);
        Scenes.Wait(1f);
        Assert.NotEqual(shown, ui.TimeDisplay.text);
        ui.PauseGame();
        ui.UnpauseGame();
        Scenes.Wait(0.6f);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void LeavingALevelLoadsTheRightScene()
    {
        // Level 0 has a star, so level 1 is open and level 2 is not.
        Begin(36, 1);
        Play(0);
        LevelManager first = LevelManager.CurrentLevel;
        LevelUI.Instance.PauseGame();
        Scenes.Wait(0.2f);
        LevelUI.Instance.Restart();
        Scenes.Wait(0.6f);
        Assert.Equal(1, Scene);
        // Restart reloads scene 1 with a new level manager rather than keeping the old one.
        Assert.NotSame(first, LevelManager.CurrentLevel);
        LevelUI.Instance.NextLevel();
        Scenes.Wait(0.6f);
        Assert.Equal(2, Scene);
        // From level 1, which has no star, the scene stays 2.
        LevelUI.Instance.NextLevel();
        Scenes.Wait(0.6f);
        Assert.Equal(2, Scene);
        LevelUI.Instance.BackToMenu(true);
        Scenes.Wait(0.6f);
        Assert.True(MainMenu.Instance.CharacterSelection.activeSelf);
    }

    /// <summary>
    /// The sound manager lives across tests, so its state is read first and the toggles are checked
    /// as flips of it.
    /// </summary>
    [Fact]
    public void SoundTogglesReachTheLibraryAndTheNextLevelsIcons()
    {
        SgLib.SoundManager sound = SgLib.SoundManager.Instance;
        bool muted = sound.IsMuted(), musicOff = sound.IsMusicOff();
        LevelUI ui = Play(0);
        ui.ToggleAudio();
        ui.ToggleMusic();
        LevelManager.CurrentLevel.PlayButtonSound();
        Assert.Equal(new[] { !muted, !musicOff }, new[] { sound.IsMuted(), sound.IsMusicOff() });
        ui = Play(1);
        // The next level's pause icons follow the library state set in the level before.
        Assert.Equal(new[] { !muted, !musicOff }, new[] { ui.SoundOff.activeSelf, ui.MusicOff.activeSelf });
        Assert.Contains("game music", _output.ToString());
        Assert.Contains("button click", _output.ToString());
    }

    [Fact]
    public void SaveComesBackOnTheNextStart()
    {
        GameSaver.CurrentSave.LevelsData[4] = 2;
        GameSaver.CurrentSave.Points = 7;
        GameSaver.CurrentSave.UnlockedChapters = 1;
        GameSaver.Save();
        GameSaver.Load();
        Assert.Equal(new[] { 2, 7, 1 }, new[] { GameSaver.CurrentSave.LevelsData[4], GameSaver.CurrentSave.Points, GameSaver.CurrentSave.UnlockedChapters });
        // Level 0 is always open, level 4 is locked because level 3 has no stars, and level 5 is
        // open because level 4 has 2.
        Assert.Equal(new[] { true, false, true }, new[] { 0, 4, 5 }.Select(GameSaver.IsLevelUnlocked));
    }

    [Fact]
    public void TweenMovesOverItsTimeAndStopLerpSkipsOnStop()
    {
        Transform item = new GameObject("Tweened").transform;
        int stops = 0;
        // A one-second linear tween of x from 0 to 2.
        LerpTool.StartLerp(item, new Vector3(2f, 0f, 0f), 1f, false, () => stops++);
        Scenes.Wait(0.5f);
        Assert.Equal(1f, item.position.x, 1);
        Assert.Equal(0, stops);
        Scenes.Wait(0.6f);
        Assert.Equal(new[] { 1f, 2f }, new[] { stops, item.position.x });
        int id = LerpTool.StartLerp(item, new Vector3(0f, 0f, 0f), 1f, true, () => stops++);
        Scenes.Wait(0.25f);
        // Smooth from x = 2 to 0, 0.25 s in, x is about 1.79, checked to one decimal place.
        Assert.Equal(1.79f, item.position.x, 1);
        LerpTool.StopLerp(id);
        // After StopLerp the position holds and OnStop is not called, so the count stays 1.
        Scenes.Wait(1f);
        Assert.Equal(1, stops);
        Assert.Equal(1.79f, item.position.x, 1);
    }

    /// <summary>
    /// 125 s is 2 minutes 5 seconds; 6000 s shows 100 minutes, so minutes are not held to two
    /// digits.
    /// </summary>
    [Theory]
    [InlineData(125, "02:05")]
    [InlineData(6000, "100:00")]
    public void ClockTimeIsMinutesAndSeconds(int seconds, string shown)
    {
        Assert.Equal(shown, LevelUI.ToClockTime(seconds));
    }

    [Fact]
    public void ChapterClosingLevelUnlocksTheNextChapterUpToTheLast()
    {
        // Winning level 11 opens chapter 1; with chapter 2 already open, winning level 35 leaves
        // it at 2.
        Play(11);
        LevelManager.CurrentLevel.EndGame(true);
        Assert.Equal(1, GameSaver.CurrentSave.UnlockedChapters);
        GameSaver.CurrentSave.UnlockedChapters = 2;
        Play(35);
        LevelManager.CurrentLevel.EndGame(true);
        Assert.Equal(2, GameSaver.CurrentSave.UnlockedChapters);
    }

    [Fact]
    public void InterstitialShowsOnEveryThirdGame()
    {
        // Six games of level 0 alternating wins and losses; the interstitial shows in exactly two
        // of them, three games apart, so losses count too.
        int[] shown = Enumerable.Range(0, 6).Where(x =>
        {
            int before = _output.ToString().Length;
            Play(0);
            LevelManager.CurrentLevel.EndGame(x % 2 == 0);
            return _output.ToString().Substring(before).Contains("interstitial");
        }).ToArray();
        Assert.Equal(2, shown.Length);
        Assert.Equal(3, shown[1] - shown[0]);
    }

    [Fact]
    public void NextAfterTheLastOrAChapterClosingLevelGoesToTheMenu()
    {
        // Every level has a star, so leaving level 11 or level 35 with Next goes to the menu,
        // scene 0, rather than to a locked level.
        Begin(36, Enumerable.Repeat(1, 36).ToArray());
        foreach (int level in new[] { 11, 35 })
        {
            Play(level);
            LevelUI.Instance.NextLevel();
            Scenes.Wait(0.6f);
            Assert.Equal(0, Scene);
        }
    }
}
