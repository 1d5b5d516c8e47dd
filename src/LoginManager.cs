/*
 * Signs players in or registers them against an HTTP auth service. The bearer token is kept in
 * PlayerPrefs so a later launch resumes the session, and the latest /auth/user profile is cached
 * for other scenes. One instance survives scene loads, and other code reads the static members:
 * AuthToken, CurrentUser, OnUserDataUpdated and MatchYourTeam. Login and register post JSON, store
 * the returned token, then fetch the profile before loading the main menu. Purchases and profile
 * refreshes reuse that same fetch, and a 401 from it clears the stored token.
 */
using System.Collections;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class LoginManager : MonoBehaviour
{
    /// <summary>
    /// Every request URL in this class is this base followed by an /auth path.
    /// </summary>
    public const string AuthBaseUrl = "http://vps.example:2612";
    /// <summary>
    /// The token is written under this key after sign-in, read in Awake, and deleted when the
    /// server answers 401.
    /// </summary>
    private const string PlayerPrefsAuthKey = "LorlaLio.AuthToken";
    /// <summary>
    /// The bounds below are inclusive and checked the same way in OnLogin and OnRegister: a
    /// 3-character username passes and a 17-character one is rejected.
    /// </summary>
    private const int MIN_USERNAME_LENGTH = 3;
    private const int MAX_USERNAME_LENGTH = 16;
    private const int MIN_PASSWORD_LENGTH = 8;
    private const int MAX_PASSWORD_LENGTH = 20;

    [Header("Login")]
    [SerializeField] private TMP_InputField usernameInputLogin;
    [SerializeField] private TMP_InputField passwordInputLogin;
    [SerializeField] private Button btnLogin;

    [Header("Register")]
    [SerializeField] private TMP_InputField usernameInputRegister;
    [SerializeField] private TMP_InputField passwordInputRegister;
    [SerializeField] private Button btnRegister;

    [Header("UI")]
    [SerializeField] private TMP_Text error_txt;

    /// <summary>
    /// Holds an empty string rather than null when there is no token, because Awake reads it with a
    /// "" default, so callers test it with IsNullOrEmpty.
    /// </summary>
    public static string AuthToken { get; private set; }

    /// <summary>
    /// Null when nothing was set or when the matchmaker string was neither red nor blue.
    /// </summary>
    public static Team? MatchYourTeam { get; private set; }

    public static void SetMatchYourTeam(string matchmakerYourTeam)
    {
        MatchYourTeam = ParseMatchmakerTeam(matchmakerYourTeam);
    }

    /// <summary>
    /// Matching ignores case and surrounding spaces, so " Blue " trims to "blue" and gives
    /// Team.Blue, while "green" gives null.
    /// </summary>
    private static Team? ParseMatchmakerTeam(string s)
    {
        if (string.IsNullOrWhiteSpace(s))
            return null;
        switch (s.Trim().ToLowerInvariant())
        {
            case "red":
                return Team.Red;
            case "blue":
                return Team.Blue;
            default:
                return null;
        }
    }

    public static void ClearMatchYourTeam()
    {
        MatchYourTeam = null;
    }
    /// <summary>
    /// Set only through SetBusy; it blocks a second login or register while one request chain is
    /// running.
    /// </summary>
    private bool _authInProgress;
    /// <summary>
    /// Raised only by ApplyUserData, that is, when a profile fetch runs with applyToStatic true.
    /// </summary>
    public static System.Action<UserData> OnUserDataUpdated;
    private static UserData _currentUser;

    /// <summary>Letzter Stand vom Server; setzt sich bei <see cref="GetUserData"/>.</summary>
    public static UserData CurrentUser
    {
        // Returns the cached profile at once. The refresh that the read starts arrives later,
        // through OnUserDataUpdated.
        get
        {
            if (instance != null)
                instance.ScheduleUserDataRefreshOnRead();
            return _currentUser;
        }
    }

    /// <summary>
    /// True while a refresh started by a read is running, so more reads in the meantime don't start
    /// more requests.
    /// </summary>
    private bool _userDataReadRefreshPending;

    public static LoginManager instance;

    // Awake is called when the script instance is being loaded.
    void Awake()
    {
        error_txt.text = "";

        // Runs before the duplicate check, so even an instance about to be destroyed reloads the
        // saved token into the static property.
        AuthToken = PlayerPrefs.GetString(PlayerPrefsAuthKey, "");
        // A second LoginManager, for example when the login scene loads again, destroys itself so
        // the first instance and its coroutines keep running.
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    // Start is called before the first frame update
    void Start()
    {
        btnLogin.onClick.AddListener(OnLogin);
        btnRegister.onClick.AddListener(OnRegister);

        // With a saved token the form is skipped: the buttons stay disabled while the token is
        // checked against /auth/user.
        if (!string.IsNullOrEmpty(AuthToken))
        {
            SetBusy(true);
            StartCoroutine(ResumeSessionCoroutine());
        }
    }

    private IEnumerator ResumeSessionCoroutine()
    {
        // The fetch applies the profile to CurrentUser, so it is filled before the main menu
        // loads.
        yield return StartCoroutine(FetchUserDataCoroutine(null, true));
        // A token the server refused has been cleared; the player signs in again.
        if (!string.IsNullOrEmpty(AuthToken))
            ProceedToMainMenu();
        SetBusy(false);
    }

    private static void ProceedToMainMenu()
    {
        // Uses LevelLoadManager when one exists and otherwise loads the scene directly.
        if (LevelLoadManager.instance != null)
            LevelLoadManager.LoadLevel("MainMenu");
        else
            UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenu");
    }

    private void SetBusy(bool busy)
    {
        _authInProgress = busy;
        if (btnLogin != null) btnLogin.interactable = !busy;
        if (btnRegister != null) btnRegister.interactable = !busy;
    }

    private void OnLogin()
    {
        // Clicks are ignored while a request chain runs, so only one sign-in can be in flight.
        if (_authInProgress) return;

        string user = usernameInputLogin.text;
        string pass = passwordInputLogin.text;

        if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(pass))
        {
            error_txt.text = "Please fill in all fields";
            return;
        }

        if (user.Length < MIN_USERNAME_LENGTH || user.Length > MAX_USERNAME_LENGTH)
        {
            error_txt.text = $"Username must be between {MIN_USERNAME_LENGTH} and {MAX_USERNAME_LENGTH} characters";
            return;
        }

        if (pass.Length < MIN_PASSWORD_LENGTH || pass.Length > MAX_PASSWORD_LENGTH)
        {
            error_txt.text = $"Password must be between {MIN_PASSWORD_LENGTH} and {MAX_PASSWORD_LENGTH} characters";
            return;
        }

        // The fields are put into the JSON by concatenation, so a username like a"b becomes "a\"b"
        // in the body.
        string body = "{\"username\":\"" + EscapeJsonString(user) + "\",\"password\":\"" + EscapeJsonString(pass) + "\"}";
        StartCoroutine(AuthPostCoroutine(AuthBaseUrl + "/auth/login", body, "Signed in."));
    }

    private void OnRegister()
    {
        if (_authInProgress) return;

        string user = usernameInputRegister.text;
        string pass = passwordInputRegister.text;

        if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(pass))
        {
            error_txt.text = "Please fill in all fields";
            return;
        }

        if (user.Length < MIN_USERNAME_LENGTH || user.Length > MAX_USERNAME_LENGTH)
        {
            error_txt.text = $"Username must be between {MIN_USERNAME_LENGTH} and {MAX_USERNAME_LENGTH} characters";
            return;
        }

        if (pass.Length < MIN_PASSWORD_LENGTH || pass.Length > MAX_PASSWORD_LENGTH)
        {
            error_txt.text = $"Password must be between {MIN_PASSWORD_LENGTH} and {MAX_PASSWORD_LENGTH} characters";
            return;
        }

        string body = "{\"username\":\"" + EscapeJsonString(user) + "\",\"password\":\"" + EscapeJsonString(pass) + "\"}";
        StartCoroutine(AuthPostCoroutine(AuthBaseUrl + "/auth/register", body, "Account created."));
    }

    /// <summary>
    /// Backslashes are doubled before quotes are escaped, so `a"b\` becomes `a\"b\\`. In the other
    /// order the backslash added for the quote would be doubled too. Null or empty input comes back
    /// unchanged.
    /// </summary>
    private static string EscapeJsonString(string s)
    {
        if (string.IsNullOrEmpty(s)) return s;
        return s.Replace("\\", "\\\\").Replace("\"", "\\\"");
    }

    private IEnumerator AuthPostCoroutine(string url, string jsonBody, string successMessage)
    {
        // The busy state covers the whole chain, including the profile fetch that follows a
        // successful sign-in.
        SetBusy(true);
        error_txt.text = "";

        using (UnityWebRequest request = new UnityWebRequest(url, "POST"))
        {
            byte[] bodyRaw = Encoding.UTF8.GetBytes(jsonBody);
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/json");

            yield return request.SendWebRequest();

            string text = request.downloadHandler != null ? request.downloadHandler.text : "";

            // Protocol errors (HTTP 4xx/5xx) go on to parsing, because the server's JSON body
            // carries the error text. Only connection and processing failures stop here.
            if (request.result != UnityWebRequest.Result.Success
                && request.result != UnityWebRequest.Result.ProtocolError)
            {
                error_txt.text = string.IsNullOrEmpty(request.error) ? "Network error" : request.error;
                SetBusy(false);
                yield break;
            }

            if (string.IsNullOrEmpty(text))
            {
                error_txt.text = "Empty response from server";
                SetBusy(false);
                yield break;
            }

            AuthApiResponse response = null;
            // JsonUtility throws ArgumentException on malformed JSON. It is caught so the generic
            // "Request failed" message shows.
            try { response = JsonUtility.FromJson<AuthApiResponse>(text); }
            catch (System.ArgumentException) { }
            if (response != null && response.ok && !string.IsNullOrEmpty(response.token))
            {
                AuthToken = response.token;
                // The token is saved before the profile fetch, so it stays stored even if that
                // fetch fails without a 401.
                PlayerPrefs.SetString(PlayerPrefsAuthKey, response.token);
                PlayerPrefs.Save();
                string userError = null;
                // Only the error is captured, and null means success: every failure path in
                // FetchUserDataCoroutine passes a non-empty message, and success passes null.
                yield return StartCoroutine(FetchUserDataCoroutine((ok, err, _) => userError = err, true));
                if (userError == null)
                    ProceedToMainMenu();
                else
                    error_txt.text = userError;
            }
            else
            {
                error_txt.text = response == null || string.IsNullOrEmpty(response.error) ? "Request failed" : response.error;
            }
        }

        // Only reached when no early exit happened, since each yield break above resets the busy
        // state itself.
        SetBusy(false);
    }

    private static void ApplyUserData(UserData u)
    {
        _currentUser = u;
        OnUserDataUpdated?.Invoke(u);
    }

    /// <summary>
    /// Bei jedem Zugriff auf <see cref="CurrentUser"/> (mit gesetztem Token) wird der Stand vom Server nachgeladen,
    /// sofern nicht bereits ein Abruf läuft.
    /// </summary>
    private void ScheduleUserDataRefreshOnRead()
    {
        if (string.IsNullOrEmpty(AuthToken)) return;
        if (_userDataReadRefreshPending) return;
        // The flag is set before the coroutine starts, so a read made while the fetch is running
        // returns early above.
        _userDataReadRefreshPending = true;
        StartCoroutine(UserDataReadRefreshCoroutine());
    }

    private IEnumerator UserDataReadRefreshCoroutine()
    {
        // The finally clears the flag when the fetch ends, so a later read can schedule a new
        // refresh.
        try
        {
            yield return StartCoroutine(FetchUserDataCoroutine(null, true));
        }
        finally
        {
            _userDataReadRefreshPending = false;
        }
    }

    /// <summary>GET /auth/user, aktualisiert <see cref="CurrentUser"/> und <see cref="OnUserDataUpdated"/>.</summary>
    public void GetUserData(System.Action<bool, string, UserData> onComplete)
    {
        // Always applies the result, so callers also get an OnUserDataUpdated event on success.
        StartCoroutine(FetchUserDataCoroutine(onComplete, true));
    }

    /// <summary>GET /auth/rc-packs.</summary>
    public void GetRcPacks(System.Action<bool, string, string> onComplete)
    {
        StartCoroutine(GetRcPacksCoroutine(onComplete));
    }

    /// <summary>
    /// Sends no Authorization header, and on success returns the raw response text to the caller
    /// unparsed.
    /// </summary>
    private IEnumerator GetRcPacksCoroutine(System.Action<bool, string, string> onComplete)
    {
        string url = AuthBaseUrl + "/auth/rc-packs";

        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            request.downloadHandler = new DownloadHandlerBuffer();
            yield return request.SendWebRequest();

            string text = request.downloadHandler != null ? request.downloadHandler.text : "";

            if (request.result != UnityWebRequest.Result.Success
                && request.result != UnityWebRequest.Result.ProtocolError)
            {
                onComplete?.Invoke(false, string.IsNullOrEmpty(request.error) ? "Network error" : request.error, null);
                yield break;
            }

            // Protocol errors pass the check above and end up here. The server body is reported,
            // or the code when the body is empty, for example "Request failed (500)".
            if (request.responseCode < 200 || request.responseCode >= 300)
            {
                onComplete?.Invoke(
                    false,
                    string.IsNullOrEmpty(text) ? "Request failed (" + request.responseCode + ")" : text,
                    null);
                yield break;
            }

            onComplete?.Invoke(true, null, text);
        }
    }

    public void PurchaseRcPack(string packId, System.Action<bool, string> onComplete)
    {
        StartCoroutine(PurchaseRcCoroutine(packId, onComplete));
    }

    private IEnumerator PurchaseRcCoroutine(string packId, System.Action<bool, string> onComplete)
    {
        if (string.IsNullOrEmpty(AuthToken))
        {
            onComplete?.Invoke(false, "Not signed in");
            yield break;
        }

        // Invalid pack IDs are rejected locally, before any request is made.
        if (!RcPack.IsValid(packId))
        {
            onComplete?.Invoke(false, "Invalid pack (use usd_5, usd_20, or usd_50)");
            yield break;
        }

        string body = "{\"pack\":\"" + EscapeJsonString(packId) + "\"}";

        string url = AuthBaseUrl + "/auth/purchase-rc";

        using (UnityWebRequest request = new UnityWebRequest(url, "POST"))
        {
            byte[] bodyRaw = Encoding.UTF8.GetBytes(body);
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/json");
            request.SetRequestHeader("Authorization", "Bearer " + AuthToken);

            yield return request.SendWebRequest();

            string text = request.downloadHandler != null ? request.downloadHandler.text : "";

            if (request.result != UnityWebRequest.Result.Success
                && request.result != UnityWebRequest.Result.ProtocolError)
            {
                onComplete?.Invoke(false, string.IsNullOrEmpty(request.error) ? "Network error" : request.error);
                yield break;
            }

            if (request.responseCode < 200 || request.responseCode >= 300)
            {
                onComplete?.Invoke(
                    false,
                    string.IsNullOrEmpty(text) ? "Request failed (" + request.responseCode + ")" : text);
                yield break;
            }

            if (string.IsNullOrEmpty(text))
            {
                onComplete?.Invoke(false, "Empty response from server");
                yield break;
            }

            PurchaseRcApiResponse response = JsonUtility.FromJson<PurchaseRcApiResponse>(text);
            if (response != null && response.ok)
            {
                bool refreshOk = false;
                string refreshErr = null;
                // After the server accepts a purchase the profile is fetched again, so CurrentUser
                // is current before onComplete runs. The purchase counts as successful only if
                // that refresh succeeds too.
                yield return StartCoroutine(FetchUserDataCoroutine((ok, err, _) =>
                {
                    refreshOk = ok;
                    refreshErr = err;
                }, true));
                if (refreshOk)
                    onComplete?.Invoke(true, null);
                else
                    onComplete?.Invoke(false, string.IsNullOrEmpty(refreshErr) ? "Purchase ok but profile refresh failed" : refreshErr);
            }
            else
            {
                string err = response != null && !string.IsNullOrEmpty(response.error) ? response.error : "Purchase failed";
                onComplete?.Invoke(false, err);
            }
        }
    }

    /// <param name="applyToStatic">Bei Auto-Refresh im Spiel (Polling): nicht <see cref="CurrentUser"/> setzen, sonst entsteht eine Endlosschleife.</param>
    private IEnumerator FetchUserDataCoroutine(System.Action<bool, string, UserData> onComplete, bool applyToStatic)
    {
        // Without a token no request is sent; the callback gets "Not signed in".
        if (string.IsNullOrEmpty(AuthToken))
        {
            onComplete?.Invoke(false, "Not signed in", null);
            yield break;
        }

        string url = AuthBaseUrl + "/auth/user";

        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Authorization", "Bearer " + AuthToken);

            yield return request.SendWebRequest();

            string text = request.downloadHandler != null ? request.downloadHandler.text : "";

            if (request.result != UnityWebRequest.Result.Success
                && request.result != UnityWebRequest.Result.ProtocolError)
            {
                onComplete?.Invoke(false, string.IsNullOrEmpty(request.error) ? "Network error" : request.error, null);
                yield break;
            }

            if (request.responseCode < 200 || request.responseCode >= 300)
            {
                // A token the server refuses is cleared, so no later start resumes it.
                if (request.responseCode == 401)
                {
                    // Reset to an empty string to match the value Awake uses when no token is
                    // stored.
                    AuthToken = "";
                    PlayerPrefs.DeleteKey(PlayerPrefsAuthKey);
                    PlayerPrefs.Save();
                }
                onComplete?.Invoke(
                    false,
                    string.IsNullOrEmpty(text) ? "Request failed (" + request.responseCode + ")" : text,
                    null);
                yield break;
            }

            if (string.IsNullOrEmpty(text))
            {
                onComplete?.Invoke(false, "Empty response from server", null);
                yield break;
            }

            AuthUserApiResponse response = JsonUtility.FromJson<AuthUserApiResponse>(text);
            // Success needs the ok flag and a user object. Anything else is reported with the
            // server's error text or "Request failed".
            if (response != null && response.ok && response.user != null)
            {
                if (applyToStatic)
                    ApplyUserData(response.user);
                onComplete?.Invoke(true, null, response.user);
            }
            else
            {
                string err = response != null && !string.IsNullOrEmpty(response.error)
                    ? response.error
                    : "Request failed";
                onComplete?.Invoke(false, err, null);
            }
        }
    }
}
