/*
 * Shows one level's menu button. Init hides the button past the last level, sets its 1-based label
 * and lock state, and reads the saved star count. OnEnable then reveals those stars one at a time,
 * 0.1 s apart, through WaitForAnimations.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class LevelButton : MonoBehaviour
{
    public int LevelNumber;

    public GameObject Enabled, Disabled;

    public Animation[] Stars;

    public Text LevelIndex;

    private int _stars;

    public void Init()
    {
        if(LevelNumber >= LevelManager.LevelsAmount)
        {
            gameObject.SetActive(false);
            return;
        }
        gameObject.SetActive(true);

        LevelIndex.text = (LevelNumber + 1).ToString();

        foreach (Animation anim in Stars)
        {
            anim.gameObject.SetActive(false);
        }

        // A level index outside the save array leaves _stars at its previous value, which is 0
        // unless it was set earlier.
        try
        {
            _stars = GameSaver.CurrentSave.LevelsData[LevelNumber];
        }
        catch (System.IndexOutOfRangeException) { }

        Enabled.SetActive(GameSaver.IsLevelUnlocked(LevelNumber));
        // Disabled always shows the opposite of Enabled.
        Disabled.SetActive(!Enabled.activeSelf);

    }

    private void OnEnable()
    {
        if(_stars >= 1)
        {
            Stars[0].gameObject.SetActive(true);
            Stars[0].Play();
            StartCoroutine(WaitForAnimations());
        }
    }

    /// <summary>
    /// Hiding the stars on disable lets the next enable replay the reveal from the first star.
    /// </summary>
    private void OnDisable()
    {
        foreach (Animation anim in Stars)
        {
            anim.gameObject.SetActive(false);
        }
    }

    public void PlayLevel()
    {
        MainMenu.Instance.PlayLevel(LevelNumber);
    }

    private IEnumerator WaitForAnimations()
    {
        yield return new WaitForSeconds(0.1f);
        if (_stars >= 2)
        {
            Stars[1].gameObject.SetActive(true);
            Stars[1].Play();
        }

        yield return new WaitForSeconds(0.1f);
        if (_stars >= 3)
        {
            Stars[2].gameObject.SetActive(true);
            Stars[2].Play();
        }
    }
}
