using UnityEngine;

/// <summary>
/// The player's character; it moves only while enabled.
/// </summary>
public class PlayerController : MonoBehaviour
{
    public static PlayerController Instance;

    public GameMode mode;

    private void Awake()
    {
        Instance = this;
    }

    public void EnablePlayer()
    {
        enabled = true;
    }

    public void DisablePlayer()
    {
        enabled = false;
    }
}
