// The engine's part for the scripts: builds each scene's objects, runs the frames and turns typed
// commands into the taps and events a player would cause.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Static state shared by the console loop and the engine's scene builder: Build fills LevelsPanel,
/// NextButton and _target for the scene it builds, and Command and Describe read them, so they
/// refer to the last scene built.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// The menu always builds this many tiles, and Main passes the same count to Start, so there is
    /// one level scene per tile and 37 scenes in all.
    /// </summary>
    public const int Tiles = 36;
    /// <summary>
    /// Printed by the default case whenever a word is unknown or its case's guard fails.
    /// </summary>
    public const string Commands =
        "levels, tile N, endless, start, wait S, point, win, lose, pause, resume, restart, next, menu, characters, ad, music, sound, click, tween X Y Z SECONDS [smooth], untween";

    /// <summary>The next level scene built plays in endless mode.</summary>
    public static bool Endless;
    /// <summary>
    /// Parent of every menu tile; it is built inactive, so the tiles stay hidden until the levels
    /// command opens it.
    /// </summary>
    public static GameObject LevelsPanel;
    public static Button NextButton;
    /// <summary>
    /// What a tween moves and Wait reports on: the levels panel in the menu, the player in a level.
    /// </summary>
    private static Transform _target;
    /// <summary>
    /// Id returned by LerpTool.StartLerp for the tween started here, or -1 when none runs; the
    /// tween's OnStop and the untween command both set it back to -1.
    /// </summary>
    private static int _tween = -1;

    /// <summary>The game's first scene: the sound and ad objects, then the menu.</summary>
    public static void Start(int levels)
    {
        // Scene 0 is the menu and scene n + 1 is level n, so 36 levels give 37 scenes.
        EngineHost.SceneCount = levels + 1;
        // The engine calls Build after each scene load to create that scene's objects.
        EngineHost.BuildScene = Build;
        // These two objects are marked to outlive scene loads, so a later call to Start finds the
        // sound manager alive and does not make a second pair.
        if (!SgLib.SoundManager.Instance)
        {
            UnityEngine.Object.DontDestroyOnLoad(Add<SgLib.SoundManager>("SoundManager"));
            UnityEngine.Object.DontDestroyOnLoad(Add<AdsManager>("AdsManager"));
        }
        // Called outside a frame, so the engine builds the menu before this returns.
        SceneManager.LoadScene(0);
    }

    /// <summary>
    /// The parent is set before SetActive, whose Sync reads activeInHierarchy, so a child of a
    /// hidden parent is not taken as live.
    /// </summary>
    private static GameObject Make(string name, Component parent = null, bool active = true)
    {
        GameObject item = new GameObject(name);
        item.transform.parent = parent ? parent.transform : null;
        item.SetActive(active);
        return item;
    }

    private static T Add<T>(string name, Component parent = null, bool active = true) where T : Component, new() =>
        Make(name, parent, active).AddComponent<T>();

    /// <summary>
    /// Three separate objects with one name, used for backgrounds, points and end-window stars.
    /// </summary>
    private static GameObject[] Three(string name, Component parent) =>
        Enumerable.Range(0, 3).Select(x => Make(name, parent)).ToArray();

    /// <summary>
    /// While the engine runs this, Sync is held back, so Awake and OnEnable reach the scripts only
    /// once the whole scene exists.
    /// </summary>
    private static void Build(int index)
    {
        // Index 0 is the menu; any other index builds the same level layout.
        if (index == 0)
        {
            MainMenu menu = Add<MainMenu>("MainMenu");
            LevelsPanel = Make("LevelsPanel", null, false);
            menu.CharacterSelection = Make("CharacterSelection", null, false);
            // Tiles get numbers 0 to 35 and are named Level 1 to Level 36.
            menu.Levels = Enumerable.Range(0, Tiles).Select(x => Tile(x, LevelsPanel.transform)).ToArray();
            _target = LevelsPanel.transform;
            return;
        }
        LevelUI ui = Add<LevelUI>("LevelUI");
        ui.Backgrounds = Three("Background", null);
        ui.TimeDisplay = Add<Text>("TimeDisplay");
        ui.TimeDisplay.text = "00:00";
        ui.CountDown = Add<Text>("CountDown");
        ui.CountDown.text = "3";
        ui.CountDownAnimation = ui.CountDown.gameObject.AddComponent<Animation>();
        // The pause and end windows start hidden; their icons, texts and stars are children, so
        // they appear only with their window.
        ui.Pause = Add<Animation>("Pause", null, false);
        ui.MusicOn = Make("MusicOn", ui.Pause);
        ui.MusicOff = Make("MusicOff", ui.Pause);
        ui.SoundOn = Make("SoundOn", ui.Pause);
        ui.SoundOff = Make("SoundOff", ui.Pause);
        ui.EndGame = Add<Animation>("EndGame", null, false);
        ui.VideoAdBaner = Make("VideoAdBaner", ui.EndGame, false);
        ui.BloodCellsAmount = Add<Text>("BloodCellsAmount", ui.EndGame);
        ui.CompletionTime = Add<Text>("CompletionTime", ui.EndGame);
        ui.Stars = Three("Star", ui.EndGame);
        ui.GotStars = Three("GotStar", ui.EndGame);
        // Kept in a static field so the next command and Describe can check whether it is on
        // screen.
        NextButton = Add<Button>("[PRZYCISK] Następny Poziom", ui.EndGame);
        ui.Buttons = new[] { NextButton };
        Add<LevelManager>("LevelManager");
        PlayerController player = Add<PlayerController>("Player");
        player.mode = Endless ? GameMode.endless : GameMode.levels;
        // Built disabled, so the player stays off until the level's scripts enable it.
        player.enabled = false;
        // Cleared as soon as it is read, so the endless command affects only the next scene built.
        Endless = false;
        _target = player.transform;
        // Three tagged points per level; the point command collects the first active one and hides
        // it, so at most three point commands succeed in a level.
        foreach (GameObject point in Three("Point", null))
        {
            point.tag = "Point";
        }
    }

    private static LevelButton Tile(int number, Transform panel)
    {
        // LevelNumber counts from 0 while the name counts from 1: tile 0 is Level 1.
        LevelButton tile = Add<LevelButton>($"Level {number + 1}", panel);
        tile.LevelNumber = number;
        tile.Enabled = Make("Enabled", tile);
        tile.Disabled = Make("Disabled", tile);
        tile.Stars = Enumerable.Range(0, 3).Select(x => Add<Animation>("Star", tile)).ToArray();
        tile.LevelIndex = Add<Text>("LevelIndex", tile);
        return tile;
    }

    /// <summary>
    /// False for a null or destroyed item as well as a hidden one, so a reference left over from an
    /// earlier scene reads as not shown.
    /// </summary>
    private static bool Shown(Component item) => item && item.gameObject.activeInHierarchy;

    /// <summary>
    /// Reads the object's own flag, not its hierarchy, so the icon state is reported whether or not
    /// its window is open.
    /// </summary>
    private static string OnOff(GameObject on) => on.activeSelf ? "on" : "off";

    /// <summary>
    /// Counts stars active in the hierarchy: two lit stars give "**", none give an empty string.
    /// </summary>
    private static string Stars(GameObject[] stars) => new string('*', stars.Count(x => x.activeInHierarchy));

    /// <summary>
    /// Runs whole frames for the time given: 0.5 s at 60 frames a second is 30 frames, and a time
    /// under half a frame runs none.
    /// </summary>
    public static void Wait(float seconds)
    {
        for (int frame = 1; frame <= Math.Round(seconds / EngineHost.FrameTime); frame++)
        {
            EngineHost.Frame();
            // While a tween runs, prints the target's position every 15 frames, a quarter second.
            if (_tween >= 0 && frame % 15 == 0)
            {
                Console.WriteLine($"tween: at {_target.position}");
            }
        }
    }

    /// <summary>One typed command: the tap or event it stands for, if its button is on screen.</summary>
    public static void Command(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Each word after the first becomes a number or NaN, read with the invariant culture so a
        // decimal point means the same everywhere: "tween 1 2 x 0.5" gives 1, 2, NaN, 0.5.
        float[] numbers = words.Skip(1).Select(x => float.TryParse(x, CultureInfo.InvariantCulture, out float n) ? n : float.NaN).ToArray();
        // A level manager whose scene has been unloaded reads false, so in the menu ui is null and
        // every guard that needs it fails.
        LevelUI ui = LevelManager.CurrentLevel ? LevelUI.Instance : null;
        bool paused = ui && ui.Pause.gameObject.activeSelf, ended = ui && ui.EndGame.gameObject.activeSelf;
        bool playing = ui && PlayerController.Instance.enabled;
        // Only active points are found, so a collected point is skipped the next time.
        GameObject point = ui ? GameObject.FindGameObjectsWithTag("Point").FirstOrDefault() : null;
        // "tile 3" picks index 2; with no number, FirstOrDefault gives 0, the index is -1 and
        // ElementAtOrDefault returns null, so the tile case does not match.
        LevelButton tile = MainMenu.Instance ? MainMenu.Instance.Levels.ElementAtOrDefault((int)numbers.FirstOrDefault() - 1) : null;
        // A case whose when guard is false doesn't match, and matching goes on to later cases and
        // ends in default, so a command whose button is not on screen only prints the help.
        switch (words.FirstOrDefault())
        {
            // An empty line, such as the one Main sends first, does nothing and prints no help.
            case null:
                break;
            case "levels" when MainMenu.Instance:
                LevelsPanel.SetActive(true);
                break;
            // A locked tile, whose Enabled child is hidden, cannot be tapped.
            case "tile" when tile && Shown(tile.Enabled.transform):
                tile.PlayLevel();
                break;
            case "endless":
                Endless = true;
                break;
            case "start" when ui:
                LevelManager.CurrentLevel.InitGame();
                break;
            // Also rejects a missing, zero, negative or non-numeric time, since NaN > 0 is false.
            case "wait" when numbers.FirstOrDefault() > 0:
                Wait(numbers[0]);
                break;
            case "point" when playing && point:
                LevelManager.CurrentLevel.AddPoint();
                point.SetActive(false);
                break;
            case "win" when playing:
            case "lose" when playing:
                // Both words end the game; only win passes true.
                LevelManager.CurrentLevel.EndGame(words[0] == "win");
                break;
            case "pause" when ui && !paused && !ended:
                ui.PauseGame();
                break;
            case "resume" when paused:
                ui.UnpauseGame();
                break;
            // Only reachable from the pause or end window, like next, menu and characters; paused
            // and ended are false without a level.
            case "restart" when paused || ended:
                ui.Restart();
                break;
            case "next" when ended && Shown(NextButton):
                ui.NextLevel();
                break;
            case "menu" when paused || ended:
            case "characters" when paused || ended:
                ui.BackToMenu(words[0] == "characters");
                break;
            case "ad" when ui && Shown(ui.VideoAdBaner.transform):
                ui.WatchAd();
                break;
            case "music" when paused:
                ui.ToggleMusic();
                break;
            case "sound" when paused:
                ui.ToggleAudio();
                break;
            case "click" when ui:
                LevelManager.CurrentLevel.PlayButtonSound();
                break;
            // Needs three coordinates and a time, all numeric; "smooth" may appear anywhere among
            // the words.
            case "tween" when numbers.Length >= 4 && !numbers.Take(4).Any(float.IsNaN):
                // The OnStop callback prints where the target stopped and clears _tween, so Wait
                // stops reporting.
                _tween = LerpTool.StartLerp(_target, new Vector3(numbers[0], numbers[1], numbers[2]), numbers[3], words.Contains("smooth"), () =>
                {
                    Console.WriteLine($"tween: OnStop at {_target.position}");
                    _tween = -1;
                });
                break;
            case "untween" when _tween >= 0:
                // StopLerp does not run OnStop, so the stop is printed and _tween cleared here.
                LerpTool.StopLerp(_tween);
                Console.WriteLine($"tween: stopped at {_target.position}");
                _tween = -1;
                break;
            default:
                Console.WriteLine($"not a command, or not on screen now; commands: {Commands}");
                break;
        }
    }

    /// <summary>What the screen shows, and the save.</summary>
    public static string Describe()
    {
        // The save line ends both the menu and the level description.
        string save = $"save: points {GameSaver.CurrentSave.Points}, unlocked chapters {GameSaver.CurrentSave.UnlockedChapters}";
        // Instance reads false once the menu scene is unloaded, which chooses between the menu and
        // the level layout.
        if (MainMenu.Instance)
        {
            // Only tiles shown on the panel are listed, each as its index, open or locked, then
            // its lit stars, for example "1:open*** 2:open 3:locked".
            string tiles = string.Join(" ", MainMenu.Instance.Levels.Where(Shown).Select(x =>
                $"{x.LevelIndex.text}:{(x.Enabled.activeSelf ? "open" : "locked")}{Stars(x.Stars.Select(s => s.gameObject).ToArray())}"));
            return $"scene 0: menu, character selection {(MainMenu.Instance.CharacterSelection.activeSelf ? "shown" : "hidden")}\n"
                + (LevelsPanel.activeSelf ? $"tiles: {tiles}\n" : "levels panel: closed\n") + save;
        }
        LevelUI ui = LevelUI.Instance;
        SgLib.SoundManager sound = SgLib.SoundManager.Instance;
        // The background number is the index of the first active one plus 1, or 0 when none is
        // active; the level counts from 1.
        string text = $"scene {SceneManager.GetActiveScene().buildIndex}: level {LevelManager.CurrentLevel.Level + 1}, {PlayerController.Instance.mode} mode, "
            + $"background {Array.FindIndex(ui.Backgrounds, x => x.activeSelf) + 1}, player {(PlayerController.Instance.enabled ? "on" : "off")}\n"
            + $"countdown {(Shown(ui.CountDown) ? ui.CountDown.text : "gone")}, timer {ui.TimeDisplay.text}\n";
        if (Shown(ui.EndGame))
        {
            text += $"end window: points {ui.BloodCellsAmount.text}, time {ui.CompletionTime.text}, stars {Stars(ui.Stars)}, "
                + $"next button {(Shown(NextButton) ? "shown" : "hidden")}, video ad banner {(ui.VideoAdBaner.activeSelf ? "shown" : "hidden")}\n";
        }
        if (Shown(ui.Pause))
        {
            text += $"pause window: sound icon {OnOff(ui.SoundOn)}, music icon {OnOff(ui.MusicOn)}\n";
        }
        // Sound state comes from the library, which outlives scene loads, rather than from the
        // pause icons.
        return text + $"sound library: sound {(sound.IsMuted() ? "off" : "on")}, music {(sound.IsMusicOff() ? "off" : "on")}\n" + save;
    }

    public static void Main()
    {
        Start(Tiles);
        // Starts with an empty line so the first state is printed before any input; ReadLine
        // returns null at end of input, which ends the loop.
        for (string line = ""; line != null; line = Console.ReadLine())
        {
            // Redirected input does not appear on screen, so each command is echoed to keep the
            // transcript readable.
            if (line.Length > 0 && Console.IsInputRedirected)
            {
                Console.WriteLine($"> {line}");
            }
            Command(line);
            // One frame after each command lets new scripts run Start and applies any scene load
            // asked for during that frame, before the screen is described.
            EngineHost.Frame();
            Console.WriteLine(Describe());
        }
    }
}
