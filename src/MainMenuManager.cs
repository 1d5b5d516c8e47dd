/*
 * Shows the signed-in player's name and CC and RC balances, switches between the menu screens, and
 * offers buttons that buy fixed RC packs. It depends on the LoginManager instance carried over
 * from the login scene and loads scene 0 when that instance is missing. Start subscribes to
 * OnUserDataUpdated, which OnDestroy removes again, clears the labels and requests a fresh
 * profile. Each buy button calls PurchaseRcPack with a fixed pack ID.
 */
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MainMenuManager : MonoBehaviour
{
    [Header("Stats")]
    [SerializeField] GameObject statsPanel;
    [SerializeField] private TMP_Text usernameText;
    [SerializeField] private TMP_Text ccText;
    [SerializeField] private TMP_Text rcText;

    [Header("Screens")]
    public GameObject mainMenuScreen;
    public GameObject gameModesScreen;
    public GameObject dummyBuyScreen;

    [Header("Dummy Buy")]
    public Button btnBuyUsd5;
    public Button btnBuyUsd20;
    public Button btnBuyUsd50;
    

    void Awake()
    {
        if (LoginManager.instance == null)
        {
            // Opening this scene without the persistent LoginManager, for example by playing it
            // directly, sends the player back to scene 0.
            SceneManager.LoadScene(0);
        }
        
    }

    void Start()
    {
        // Awake has already sent the player back to the login scene.
        if (LoginManager.instance == null)
            return;
        LoginManager.OnUserDataUpdated += OnUserUpdated;

        usernameText.text = "";
        ccText.text = "";
        rcText.text = "";

        // GetUserData also raises OnUserDataUpdated on success, so OnUserUpdated runs twice for
        // this fetch: once through the event and once through this callback.
        LoginManager.instance.GetUserData((success, error, user) =>
        {
            if (success)
            {
                OnUserUpdated(user);
            }
        });

        btnBuyUsd5.onClick.AddListener(() => OnBuy("usd_5"));
        btnBuyUsd20.onClick.AddListener(() => OnBuy("usd_20"));
        btnBuyUsd50.onClick.AddListener(() => OnBuy("usd_50"));
    }

    void OnBuy(string packId)
    {
        LoginManager.instance.PurchaseRcPack(packId, (success, error) =>
        {
            if (success)
            {
                // CurrentUser already holds the profile refreshed by the purchase. Reading it here
                // also starts another background refresh.
                OnUserUpdated(LoginManager.CurrentUser);
            }
        });
    }

    void OnDestroy()
    {
        LoginManager.OnUserDataUpdated -= OnUserUpdated;
    }

    void Update()
    {

    }

    void OnUserUpdated(UserData user)
    {
        // The labels stay empty until a profile arrives, because Start clears them first.
        usernameText.text = user.username;
        ccText.text = CoinHelper.FormatString(user.cc) + " CC";
        rcText.text = CoinHelper.FormatString(user.rc) + " RC";
    }

    public void ShowMainMenuScreen()
    {
        statsPanel.SetActive(true);
        mainMenuScreen.SetActive(true);
        gameModesScreen.SetActive(false);
        dummyBuyScreen.SetActive(false);
    }

    public void ShowGameModesScreen()
    {
        statsPanel.SetActive(true);
        mainMenuScreen.SetActive(false);
        gameModesScreen.SetActive(true);
        dummyBuyScreen.SetActive(false);
    }

    public void ShowDummyBuyScreen()
    {
        // The stats panel is hidden only on the buy screen; the other two screens show it.
        statsPanel.SetActive(false);
        mainMenuScreen.SetActive(false);
        gameModesScreen.SetActive(false);
        dummyBuyScreen.SetActive(true);
    }
}
