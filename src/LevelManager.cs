/*
 * Runs one level scene: a countdown, in endless mode only, leads into StartGame, after which a
 * timer counts up until EndGame scores the run. EndGame grants up to three stars, updates the
 * save, unlocks chapters and achievements, shows the results panel, and on every third call shows
 * an interstitial ad. The static CurrentLevel and LevelUI.Instance connect it to the scene's UI.
 * Update does nothing until InitGame has run.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LevelManager : MonoBehaviour
{
    public const int ChaptersAmount = 3;

    public static LevelManager CurrentLevel;

    /// <summary>
    /// Static, so the count carries across level scene loads.
    /// </summary>
    private static int _gamesCount;

    public int StarTime = 30;

    private int _currentPoints;
    private int _starPoints;

    private float _currentTime;

    private bool _started;
    private bool _countDownStarted;

    /// <summary>
    /// Scene 0 is the menu, so build indices 1..N are levels 0..N-1; Level uses the same offset.
    /// </summary>
    public static int LevelsAmount => SceneManager.sceneCountInBuildSettings - 1;

    public int Level => SceneManager.GetActiveScene().buildIndex-1;

    private void Awake()
    {
        CurrentLevel = this;
    }

    private void Start()
    {
        SgLib.Utilities.PlayGameMusic();
    }

    public void DisplayText(string text)
    {
        LevelUI.Instance.CountDown.text = text;
        LevelUI.Instance.CountDownAnimation.Play();
    }

    public void InitGame()
    {
        // The countdown text shown at this moment sets the starting number of seconds.
        _currentTime = int.Parse(LevelUI.Instance.CountDown.text);
        _countDownStarted = true;
    }

    private void Update()
    {
        if (!_countDownStarted)
        {
            return;
        }

        if (LevelUI.Instance.EndGame.gameObject.activeSelf)
        {
            return;
        }

        if(PlayerController.Instance.mode == GameMode.endless)
        {
            if (!_started)
            {
                // Counts down 1.25 times faster than real time.
                _currentTime -= Time.deltaTime * 1.25f;
                int currentTime = (int)_currentTime;

                int shownTime = int.Parse(LevelUI.Instance.CountDown.text);

                // The cast truncates toward zero, so "0" stays shown while _currentTime is between
                // -1 and 1, about 1.6 s, before the game starts.
                if(_currentTime < -1)
                {
                    StartGame();
                    return;
                }

                if (currentTime != shownTime)
                {
                    DisplayText(currentTime.ToString());
                }
                return;
            }
        }

        // Outside endless mode the game starts on the first frame after InitGame.
        if (!_started)
        {
            StartGame();
        }

        _currentTime += Time.deltaTime;
        LevelUI.Instance.TimeDisplay.text = LevelUI.ToClockTime((int)_currentTime);
    }

    private void OnDestroy()
    {
        CurrentLevel = null;
    }

    public void StartGame()
    {
        LevelUI.Instance.CountDown.gameObject.SetActive(false);
        _currentPoints = 0;
        _currentTime = 0;
        // The count of "Point" objects is taken at start, as the total needed for the collection
        // star.
        _starPoints = GameObject.FindGameObjectsWithTag("Point").Length;
        PlayerController.Instance.EnablePlayer();
        _started = true;
    }

    public void AddPoint()
    {
        _currentPoints++;
    }

    public void EndGame(bool won)
    {
        // A lost run hides the next-level button, found by its object name.
        if (!won)
        {
            var button = LevelUI.Instance.Buttons.FirstOrDefault(x => x.gameObject.name == "[PRZYCISK] Następny Poziom");
            if (button)
            {
                button.gameObject.SetActive(false);
            }
        }

        _gamesCount++;

        PlayerController.Instance.DisablePlayer();
        // An interstitial follows every third finished game.
        if (_gamesCount == 3)
        {
            _gamesCount = 0;
            EasyMobile.AdManager.ShowInterstitialAd();
        }

        // Example with StarTime 30: a win with 10 of 10 points in 40 s scores 2, and 10 of 10 in
        // 25 s scores 3. A loss always scores 0.
        int stars = won ? 1 : 0;
        if(won && _currentPoints == _starPoints)
        {
            stars++;
        }
        if(won && _currentTime <= StarTime)
        {
            stars++;
        }

        LevelUI.Instance.BloodCellsAmount.text = $"{_currentPoints}/{_starPoints}";
        LevelUI.Instance.CompletionTime.text = LevelUI.ToClockTime((int)_currentTime);
        
        LevelUI.Instance.Stars[0].SetActive(stars >= 1);
        LevelUI.Instance.GotStars[0].SetActive(stars >= 1);
        
        LevelUI.Instance.Stars[1].SetActive(stars >= 2);
        LevelUI.Instance.GotStars[1].SetActive(stars >= 2);
        
        LevelUI.Instance.Stars[2].SetActive(stars == 3);
        LevelUI.Instance.GotStars[2].SetActive(stars == 3);

        LevelUI.Instance.EndGame.gameObject.SetActive(true);

        if (won)
        {
            // Levels 11, 23, ... close a chapter. Level 11 gives nextChapter=2 and unlocks chapter
            // index 1; level 23 unlocks index 2. Level 35 gives nextChapter=4, which exceeds
            // ChaptersAmount, so nothing changes.
            if ((Level + 1) % 12 == 0)
            {
                int nextChapter = ((Level + 1) / 12)+1;
                if (nextChapter <= ChaptersAmount && GameSaver.CurrentSave.UnlockedChapters < nextChapter - 1)
                {
                    GameSaver.CurrentSave.UnlockedChapters = nextChapter - 1;
                }
            }


            // The saved star count only rises, so a worse replay keeps the best result.
            if (stars > GameSaver.CurrentSave.LevelsData[Level])
            {
                GameSaver.CurrentSave.LevelsData[Level] = stars;
            }
            GameSaver.CurrentSave.Points += _currentPoints;
            GameSaver.Save();

            AchievementsCheck(stars);
        }

        // In endless mode a lost run adds its points too; a win added them above.
        if (!won && PlayerController.Instance.mode == GameMode.endless)
        {
            GameSaver.CurrentSave.Points += _currentPoints;
            GameSaver.Save();
        }

        if (AdsManager.instance)
        {
            // The reward-ad banner appears only when an AdsManager exists and an incentivized ad
            // is ready.
            LevelUI.Instance.VideoAdBaner.SetActive(AppLovin.IsIncentInterstitialReady(null));
        }
    }

    public void OnWatchAdCompleted()
    {
        // Unsubscribing first stops this handler from crediting later ads too.
        AdsManager.instance.success -= OnWatchAdCompleted;
        // Adds this run's points once more, on top of any that EndGame already added.
        GameSaver.CurrentSave.Points += _currentPoints;
        GameSaver.Save();
        LevelUI.Instance.VideoAdBaner.SetActive(false);
    }

    private void AchievementsCheck(int stars)
    {
        if(Level == 0)
        {
            EasyMobile.GameServiceManager.UnlockAchievement("First");
        }

        if(stars == 3)
        {
            EasyMobile.GameServiceManager.UnlockAchievement("Perfect");
        }

        if (GameSaver.CurrentSave.TotalStars >= 10)
        {
            EasyMobile.GameServiceManager.UnlockAchievement("A Bunch of Stars");
        }

        // Levels 11, 23 and 35 close chapters one, two and three.
        if (Level == 11)
        {
            EasyMobile.GameServiceManager.UnlockAchievement("Guts");
        }

        if (GameSaver.CurrentSave.TotalStars >= 50)
        {
            EasyMobile.GameServiceManager.UnlockAchievement("Constellation");
        }

        if (Level == 23)
        {
            EasyMobile.GameServiceManager.UnlockAchievement("Lungs");
        }

        if (Level == 35)
        {
            EasyMobile.GameServiceManager.UnlockAchievement("Brain");
        }
    }

    public void PlayButtonSound()
    {
        SgLib.Utilities.ButtonClickSound();
    }
    
}
