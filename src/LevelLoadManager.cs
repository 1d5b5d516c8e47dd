using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Loads scenes and shows the game-over panel. Kept across scenes; a later copy destroys its whole
/// game object.
/// </summary>
public class LevelLoadManager : MonoBehaviour
{
    public static LevelLoadManager instance;

    public GameObject gameOverPanel;
    public TMP_Text txtWinner;
    public TMP_Text txtScore;
    public Button btnMainMenu;

    void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
        gameOverPanel.SetActive(false);
        btnMainMenu.onClick.AddListener(OnMainMenu);
    }

    public static void LoadLevel(string sceneName)
    {
        SceneManager.LoadScene(sceneName);
    }

    public void SetupGameOver(Team winner, int redScore, int blueScore)
    {
        txtWinner.text = winner + " wins";
        txtScore.text = redScore + " - " + blueScore;
        gameOverPanel.SetActive(true);
    }

    private void OnMainMenu()
    {
        gameOverPanel.SetActive(false);
        LoadLevel("MainMenu");
    }
}
