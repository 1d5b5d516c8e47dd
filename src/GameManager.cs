/*
 * Runs a networked, turn-based puck-flicking match with Mirror. The server checks every frame
 * whether any puck or the ball is moving and counts the active team's turn time. It flips the
 * selected team after shots and timeouts, scores goals, and ends the match when a team reaches
 * three goals. Clients follow through SyncVar hooks and ClientRpcs, which drive the waiting panel,
 * whistle, timer beeps, the flashing timer and goal effects. On a dedicated server,
 * ConfigureDedicatedMatchReporting must run first. After that, team joins, game over and an early
 * room close are sent as JSON bodies through DedicatedMatchInternalApi, and each kind is sent at
 * most once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;

/// <summary>
/// The static accessors below all go through instance, so they need Awake to have run on the
/// scene's GameManager.
/// </summary>
public class GameManager : NetworkBehaviour
{
    /// <summary>Avoid duplicate "match ended" patches when several shutdown hooks fire.</summary>
    private static bool _dedicatedRoomClosedReported;

    public static MatchmadePlayer RedPlayer { get; set; }
    public static MatchmadePlayer BluePlayer { get; set; }

    /// <summary>
    /// Every reporting path returns early when this is zero or negative, or when the secret is
    /// empty.
    /// </summary>
    public static int DedicatedMatchId { get; private set; }

    public static string DedicatedMatchSecret { get; private set; } = "";

    /// <summary>
    /// When ConfigureDedicatedMatchReporting replaces this value, trailing slashes are trimmed, so
    /// request paths can be appended directly.
    /// </summary>
    public static string DedicatedInternalApiBase { get; private set; } = "http://match-api.example:2612";

    /// <summary>
    /// These flags are per instance and stop a second report for the same event from this
    /// component. Unlike _dedicatedRoomClosedReported, they start false again on a new GameManager.
    /// </summary>
    private bool _dedicatedReportedRedJoin;
    private bool _dedicatedReportedBlueJoin;
    private bool _dedicatedReportedGameOver;

    /// <summary>Dedicated server only: sets the match id, secret and internal API base used for match reporting.</summary>
    public static void ConfigureDedicatedMatchReporting(
        int matchId,
        string secret = null,
        string internalApiBaseUrl = null)
    {
        DedicatedMatchId = matchId;
        // A null secret leaves the secret empty, which turns reporting off.
        DedicatedMatchSecret = secret ?? "";
        // A null, empty or whitespace base URL keeps whatever base was set before.
        if (!string.IsNullOrWhiteSpace(internalApiBaseUrl))
            DedicatedInternalApiBase = internalApiBaseUrl.TrimEnd('/');
        Logger.Log($"Configured dedicated match reporting for match id {matchId} with secret {(string.IsNullOrEmpty(DedicatedMatchSecret) ? "unset" : "set")} and internal api base {DedicatedInternalApiBase}");
    }

    /// <summary>
    /// Dedicated server only: reports that the room closed before the match finished.
    /// Runs <b>synchronously</b> (not a coroutine), blocking until the request is done.
    /// </summary>
    public static void ReportDedicatedMatchRoomClosed()
    {
        // The flag is set only after the id and secret checks pass, so a call made before
        // configuration does not block a later, configured call.
        if (_dedicatedRoomClosedReported || DedicatedMatchId <= 0 || string.IsNullOrEmpty(DedicatedMatchSecret))
            return;
        _dedicatedRoomClosedReported = true;
        if (DedicatedMatchId <= 0 || string.IsNullOrEmpty(DedicatedMatchSecret))
            return;
        using var req = DedicatedMatchInternalApi.BuildRequest(
            DedicatedInternalApiBase,
            DedicatedMatchId,
            DedicatedMatchSecret,
            "{\"status\":-1}");
        // This polls every 16 ms on the calling thread, which stays blocked until the request is
        // done.
        var op = req.SendWebRequest();
        while (!op.isDone)
            Thread.Sleep(16);
        DedicatedMatchInternalApi.LogIfFailed(req);
    }

    /// <summary>
    /// The invariant culture keeps the digits and separators fixed whatever the machine locale,
    /// giving UTC with millisecond precision and a trailing Z.
    /// </summary>
    private static string Iso8601UtcNow() =>
        DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// This computes motion live on whichever peer reads it, unlike m_isMoving, which only the
    /// server writes.
    /// </summary>
    public static bool isMoving => instance.IsMoving();

    public static Action<Team> OnTeamChanged;

    /// <summary>
    /// The server rewrites this every Update. Clients read it to pause the turn beep while anything
    /// moves.
    /// </summary>
    [SyncVar] public bool m_isMoving;
    /// <summary>
    /// The server sets this once it finds exactly two NetPlayer objects; the hook then toggles the
    /// waiting panel on clients.
    /// </summary>
    [SyncVar(hook = nameof(OnGameStartedChanged))] public bool gameStarted;
    [SyncVar(hook = nameof(OnSelectedTeamChanged))] public Team SelectedTeam;
    /// <summary>
    /// turnTimerCounter counts up from 0. The turn ends when it reaches turnTimer, so the remaining
    /// time is turnTimer minus turnTimerCounter.
    /// </summary>
    public int turnTimer = 10;
    [SyncVar] public float turnTimerCounter;
    public float puckForce = 20f;
    /// <summary>
    /// The curve turns drag length into a force multiplier. With the defaults, a drag of length 1
    /// evaluates to 1, giving an impulse of 20 * 1 = 20.
    /// </summary>
    public AnimationCurve puckForceCurve = AnimationCurve.Linear(0, 3, 1, 1);
    /// <summary>
    /// This is the time, in seconds, over which CoroutinePostLaunch ramps the ball's damping from 0
    /// to 10 after a shot.
    /// </summary>
    public float ballMoveTime = 3f;
    public Rigidbody2D ball;
    /// <summary>
    /// Both scores share one hook, and the hook rewrites both texts from the current fields.
    /// </summary>
    [SyncVar(hook = nameof(OnScoreChanged))]
    public int redScore, blueScore;
    
    [Header("Effects")]
    public ParticleSystem[] redGoalEffects;
    public ParticleSystem[] blueGoalEffects;

    [Header("UI")]
    public TMP_Text redScoreText;
    public TMP_Text blueScoreText;
    public float puckDragClampMax = 5f;
    /// <summary>
    /// OnPointerUp cancels any drag shorter than this instead of shooting.
    /// </summary>
    public float puckDragMinClamp = 1f;
    public CanvasGroupUtils blueTimerGroup;
    [FormerlySerializedAs("timerGroup")] public CanvasGroupUtils redTimerGroup;
    
    [Header("Timer Flash Settings")]
    [Tooltip("Minimum flash speed when timer is at 5 seconds")]
    public float minFlashSpeed = 10f;
    [Tooltip("Maximum flash speed when timer is at 0 seconds")]
    public float maxFlashSpeed = 20f;

    /// <summary>
    /// This holds the drag length of the last shot, as stored by OnPointerUp.
    /// </summary>
    public float curPuckPullForce = 0;

    /// <summary>
    /// This counts shots since the last goal. OnGoal treats a value of exactly 1 as a kickoff goal,
    /// then sets it back to 0.
    /// </summary>
    [SyncVar]
    public int hitCounter;

    [Header("Misc")]
    public List<Puck> pucks = new List<Puck>();

    public static GameManager instance;
    
    /// <summary>
    /// This is the remaining time seen on the previous frame. UpdateTimerColor compares against it
    /// to spot a timer reset.
    /// </summary>
    private float lastRemainingTime = 10f;
    /// <summary>
    /// -1 means there is no baseline yet, so the first countdown value read sets the baseline
    /// without a beep.
    /// </summary>
    private int _lastTurnTimerBeepFloor = -1;
    
    private void OnGameStartedChanged(bool oldStarted, bool newStarted)
    {
        if(newStarted)
        {
            GameCanvas.instance.HideWaitingForOpponentPanel();
            if (AudioManager.instance != null)
                AudioManager.instance.SetCrowdNoiseType(CrowdNoiseType.Normal);
        }
        else
            GameCanvas.instance.ShowWaitingForOpponentPanel();
    }
    
    /// <summary>
    /// The whistle plays only on clients, only while the game is running, and only when the team
    /// really changed.
    /// </summary>
    private void OnSelectedTeamChanged(Team oldTeam, Team newTeam)
    {
        Logger.Log($"Selected team changed from {oldTeam} to {newTeam}");
        OnTeamChanged?.Invoke(newTeam);
        if (isClient && gameStarted && oldTeam != newTeam && AudioManager.instance != null)
            AudioManager.instance.PlayRefereeWhistle();
    }

    /// <summary>
    /// The hook forwards each synced change to GameEvents.OnSelectedPuckChanged, so listeners hear
    /// about selections made on another peer.
    /// </summary>
    [SyncVar(hook = nameof(OnSelectedPuckChanged))] [SerializeField] private Puck selectedPuck = null;
    public static bool NoPuckSelected
    {
        get
        {
            return instance.selectedPuck == null;
        }
    }

    /// <summary>
    /// The first registered puck stands for all of them, and the getter returns 1 when none are
    /// registered. The setter writes every registered puck.
    /// </summary>
    public float puckMass
    {
        get
        {
            if(pucks.Count > 0)
                return pucks[0].rb.mass;
            return 1;
        }
        set
        {
            foreach(var puck in pucks)
            {
                puck.rb.mass = value;
            }
        }
    }

    /// <summary>
    /// This works like puckMass, except the getter returns 0 damping when no puck is registered.
    /// </summary>
    public float puckDrag
    {
        get
        {
            if(pucks.Count > 0)
                return pucks[0].rb.linearDamping;
            return 0;
        }
        set
        {
            foreach(var puck in pucks)
            {
                puck.rb.linearDamping = value;
            }
        }
    }

    void Awake()
    {
        instance = this;
    }

    /// <summary>Server only: reports the join time of the player assigned to the given team.</summary>
    public void OnMatchPlayerTeamAssigned(Team team)
    {
        if (!isServer)
            return;
        if (DedicatedMatchId <= 0 || string.IsNullOrEmpty(DedicatedMatchSecret))
            return;

        // The status depends on how many NetPlayer objects exist at this moment. If the first
        // player to join gets Red, Red is sent status 1; when Blue joins as the second player,
        // Blue is sent status 2.
        int total = FindObjectsByType<NetPlayer>(FindObjectsSortMode.None).Length;
        string joinIso = Iso8601UtcNow();
        // A repeat Red call skips this block and then fails the Blue check, so nothing more is
        // sent.
        if (team == Team.Red && !_dedicatedReportedRedJoin)
        {
            _dedicatedReportedRedJoin = true;
            int status = total >= 2 ? 2 : 1;
            string json = "{\"red_joined_at\":\"" + joinIso + "\",\"status\":" + status + "}";
            StartCoroutine(DedicatedMatchPatch(DedicatedInternalApiBase, DedicatedMatchId, DedicatedMatchSecret, json));
            return;
        }

        if (team == Team.Blue && !_dedicatedReportedBlueJoin)
        {
            _dedicatedReportedBlueJoin = true;
            int status = total >= 2 ? 2 : 1;
            string json = "{\"blue_joined_at\":\"" + joinIso + "\",\"status\":" + status + "}";
            StartCoroutine(DedicatedMatchPatch(DedicatedInternalApiBase, DedicatedMatchId, DedicatedMatchSecret, json));
        }
    }

    /// <summary>
    /// The id and secret are checked again here because they arrive as parameters. The request is
    /// disposed once the coroutine ends.
    /// </summary>
    private IEnumerator DedicatedMatchPatch(string baseUrl, int matchId, string secret, string json)
    {
        if (matchId <= 0)
            yield break;
        if (string.IsNullOrEmpty(secret))
            yield break;
        using var req = DedicatedMatchInternalApi.BuildRequest(baseUrl, matchId, secret, json);
        yield return req.SendWebRequest();
        DedicatedMatchInternalApi.LogIfFailed(req);
    }

    /// <summary>Public helper for server-side components to update the winner.</summary>
    public IEnumerator DedicatedMatchPatchWinner(string baseUrl, int matchId, string secret, string winnerLower)
    {
        if (matchId <= 0)
            yield break;
        if (string.IsNullOrEmpty(secret))
            yield break;
        string json = "{\"winner\":\"" + winnerLower + "\"}";
        using var req = DedicatedMatchInternalApi.BuildWinnerRequest(baseUrl, matchId, secret, json);
        yield return req.SendWebRequest();
        DedicatedMatchInternalApi.LogIfFailed(req);
    }

    /// <summary>
    /// Guards run in order: server only, reporting configured, then at most one game-over report
    /// per instance.
    /// </summary>
    private void ReportDedicatedMatchGameOver(Team winningTeam)
    {
        if (!isServer)
            return;
        if (DedicatedMatchId <= 0 || string.IsNullOrEmpty(DedicatedMatchSecret))
            return;
        if (_dedicatedReportedGameOver)
            return;
        _dedicatedReportedGameOver = true;
        StartCoroutine(CoReportDedicatedMatchGameOver(winningTeam));
    }

    private IEnumerator CoReportDedicatedMatchGameOver(Team winningTeam)
    {
        // Yielding a nested coroutine makes the winner request start only after the status request
        // has completed.
        yield return DedicatedMatchPatch(
            DedicatedInternalApiBase, DedicatedMatchId, DedicatedMatchSecret, "{\"status\":3}");
        // Any team other than Red is reported as blue.
        string winner = winningTeam == Team.Red ? "red" : "blue";
        yield return DedicatedMatchPatchWinner(
            DedicatedInternalApiBase, DedicatedMatchId, DedicatedMatchSecret, winner);
    }

    private void Start()
    {
        // Listeners start with no selection. The server runs at 30 frames per second and other
        // peers at 100.
        GameEvents.OnSelectedPuckChanged?.Invoke(null);
        Application.targetFrameRate = (isServer) ? 30 : 100;
    }
    
    /// <summary>
    /// Pucks added here drive IsMoving, puckMass, puckDrag and CoroutineReset.
    /// </summary>
    public void RegisterPuck(Puck puck)
    {
        pucks.Add(puck);
    }

    public void DisposePuck(Puck puck)
    {
        pucks.Remove(puck);
    }
    
    void OnSelectedPuckChanged(Puck oldPuck, Puck newPuck)
    {
        GameEvents.OnSelectedPuckChanged?.Invoke(newPuck);
    }
    
    public static Puck SelectedPuck
    {
        get
        {
            return instance.selectedPuck;
        }
        set
        {
            instance.SetSelectedPuck(value);
        }
    }

    void SetSelectedPuck(Puck puck)
    {
        selectedPuck = puck;
        GameEvents.OnSelectedPuckChanged?.Invoke(puck);
    }

    /// <summary>
    /// While anything moves, or while input is frozen after a goal, this returns null. Otherwise it
    /// searches the scene rather than the pucks list, and considers only pucks on SelectedTeam.
    /// </summary>
    public Puck GetClosestPuck(Vector2 position)
    {
        if (IsMoving())
            return null;
 
        // first find the closest puck
        Puck[] pucks = FindObjectsOfType<Puck>();
        float minDist = float.MaxValue;
        Puck closestPuck = null;
        foreach (Puck puck in pucks)
        {
            if (puck.team != SelectedTeam)
                continue;
            float dist = Vector2.Distance(position, puck.transform.position);
            if (dist < minDist)
            {
                minDist = dist;
                closestPuck = puck;
            }
        }
        return closestPuck;
    }

    public void OnPointerUp(Vector2 direction)
    {
        // A short drag clears the selection without any force, leaves hitCounter unchanged and
        // does not switch teams.
        if(direction.magnitude < puckDragMinClamp)
        {
            selectedPuck = null;
            GameEvents.OnSelectedPuckChanged?.Invoke(null);
            return;
        }
        // Each shot restarts the ball-damping ramp from zero damping.
        if(coroutinePostLaunch != null)
            StopCoroutine(coroutinePostLaunch);
        coroutinePostLaunch = StartCoroutine(CoroutinePostLaunch());

        curPuckPullForce = direction.magnitude;
        float finalForce = puckForce * puckForceCurve.Evaluate(curPuckPullForce);
        Logger.Log($"force = {puckForce} * {puckForceCurve.Evaluate(curPuckPullForce)} = {finalForce}");
        Logger.Log($"launching puck at {direction} with {finalForce * -direction} force");
        // The force is applied opposite to the drag, so pulling back launches the puck forward as
        // one impulse.
        selectedPuck.GetComponent<Rigidbody2D>().AddForce(-direction * finalForce, ForceMode2D.Impulse);
        hitCounter++;
        selectedPuck = null;
        GameEvents.OnSelectedPuckChanged?.Invoke(null);

        SwitchTeams();
    }

    /// <summary>
    /// Turn changes only happen on the server; SelectedTeam and turnTimerCounter then sync to
    /// clients.
    /// </summary>
    private void SwitchTeams()
    {
        if (!isServer)
        {
            Debug.LogWarning("SwitchTeams called on client, skipping");
            return;
        }
        // A switch still waiting for the field to stop is the one flip; a second would flip back.
        if (switchingTeams)
            return;
        StartCoroutine(CoroutineSwitchTeams());
    }

    private bool switchingTeams = false;
    /// <summary>
    /// switchingTeams stays true from the first frame to the flip, which also pauses
    /// HandleTurnTimer's counting.
    /// </summary>
    private IEnumerator CoroutineSwitchTeams()
    {
        switchingTeams = true;
        // add delay to make sure other client is not eating a puck play, i.e m_isMoving could be false for a few frames while the other client is still playing
        for(int i = 0; i < 3; i++)
            yield return null;
        // wait until nothing on the field is moving
        while (m_isMoving)
        {
            yield return null;
        }
        // The counter is zeroed and the team flipped only after the field is still. Any team other
        // than Red becomes Red.
        turnTimerCounter = 0;
        SelectedTeam = (SelectedTeam == Team.Red) ? Team.Blue : Team.Red;
        OnTeamChanged?.Invoke(SelectedTeam);
        switchingTeams = false;
    }

    private Coroutine coroutinePostLaunch;
    /// <summary>
    /// t gains Time.deltaTime / ballMoveTime each frame. With ballMoveTime 3 at 60 fps, damping
    /// climbs from 0 to 10 over about 180 frames.
    /// </summary>
    IEnumerator CoroutinePostLaunch()
    {
        float t = 0;
        while(t < 1)
        {
            t += Time.deltaTime / ballMoveTime;
            ball.linearDamping = Mathf.Lerp(0, 10, t);
            yield return null;
        }
    }

    private bool freezeInput = false;
    /// <summary>
    /// While freezeInput is set, this reports motion, so the turn timer stalls and puck picking is
    /// blocked during goal sequences. Otherwise it compares each speed against 0.01.
    /// </summary>
    bool IsMoving()
    {
        if (freezeInput)
            return true;
        float minMoveDist = 0.01f;
        // check any puck is moving
        foreach (Puck puck in pucks)
        {
            if (puck.rb.linearVelocity.magnitude > minMoveDist)
            {
                return true;
            }
        }
        
        // check if ball is moving
        if (ball.linearVelocity.magnitude > minMoveDist)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// The server owns motion, the timer and the game start. Every peer then updates the beep and
    /// the timer color from the synced values.
    /// </summary>
    void Update()
    {
        if (isServer)
        {
            m_isMoving = IsMoving();
            HandleTurnTimer();
            // The scene is searched every frame until the game starts, and the game starts only
            // with exactly two players.
            if (!gameStarted && FindObjectsOfType<NetPlayer>().Length == 2)
            {
                gameStarted = true;
                GameCanvas.instance.HideWaitingForOpponentPanel();
                Logger.Log("Game started On Server");
            }
        }
        UpdateLocalTurnTimerBeep();
        UpdateTimerColor();
    }

    /// <summary>
    /// Beeps each time the countdown (turnTimer - turnTimerCounter, floored) drops while the local player's turn is active.
    /// </summary>
    void UpdateLocalTurnTimerBeep()
    {
        if (!isClient || NetPlayer.localPlayer == null)
            return;
        // Leaving your own turn clears the baseline, so the first second shown on your next turn
        // does not beep.
        if (!gameStarted || SelectedTeam != NetPlayer.localPlayer.myTeam)
        {
            _lastTurnTimerBeepFloor = -1;
            return;
        }

        if (m_isMoving || turnTimerCounter >= turnTimer)
            return;
        // With turnTimer 10 and a counter of 3.2, this shows 6. The beep comes when it first drops
        // to 5.
        int displayNum = Mathf.FloorToInt(turnTimer - turnTimerCounter);
        if (displayNum != _lastTurnTimerBeepFloor)
        {
            if (_lastTurnTimerBeepFloor >= 0 && displayNum < _lastTurnTimerBeepFloor && AudioManager.instance != null)
                AudioManager.instance.PlayTimerBeep();
            _lastTurnTimerBeepFloor = displayNum;
        }
    }

    void HandleTurnTimer()
    {
        // The counter advances only while the game has started, nothing moves and no switch is
        // pending. Reaching turnTimer starts a switch and zeroes the count.
        if (turnTimerCounter < turnTimer)
        {
            if (!isMoving && !switchingTeams)
            {
                if (gameStarted)
                {
                    turnTimerCounter += Time.deltaTime;
                }
            }
        }
        else
        {
            SwitchTeams();
            turnTimerCounter = 0;
        }
        
    }

    /// <summary>
    /// Example: with 2.5 s remaining, the intensity is 0.5 and the speed is Lerp(10, 20, 0.5) = 15
    /// per second. The blend then swings between 0.15 and 0.5 toward red.
    /// </summary>
    void UpdateTimerColor()
    {
        float remainingTime = turnTimer - turnTimerCounter;

        // Detect timer reset: if remaining time jumped up significantly, reset flash phase
        if (remainingTime > lastRemainingTime + 2f)
        {
            flashPhase = 0f;
            lastUpdateTime = 0f;
        }
        lastRemainingTime = remainingTime;

        // The active team's timer may flash; the other timer is forced to white.
        CanvasGroupUtils timerGroup = (SelectedTeam == Team.Red) ? redTimerGroup : blueTimerGroup;

        CanvasGroupUtils otherGroup = (SelectedTeam == Team.Red) ? blueTimerGroup : redTimerGroup;
        if (otherGroup != null)
        {
            otherGroup.overrideColor = Color.white;
        }

        if (timerGroup == null)
        {
            if (remainingTime >= 5f || !gameStarted)
            {
                flashPhase = 0f;
                lastUpdateTime = 0f;
            }
            return;
        }

        if (remainingTime < 5f && gameStarted)
        {
            float flashIntensity = 1f - (remainingTime / 5f);
            
            float flashSpeed = Mathf.Lerp(minFlashSpeed, maxFlashSpeed, flashIntensity);
            
            // A zero lastUpdateTime marks the first flashing frame, so the phase starts at 0 and
            // does not jump by the full Time.time.
            if (lastUpdateTime > 0)
            {
                float deltaTime = Time.time - lastUpdateTime;
                flashPhase += flashSpeed * deltaTime;
            }
            else
            {
                flashPhase = 0f;
            }
            lastUpdateTime = Time.time;
            
            float flash = (Mathf.Sin(flashPhase) + 1f) * 0.5f;

            float blend = flashIntensity * (0.3f + flash * 0.7f);
            
            Color normalColor = Color.white;
            Color flashColor = Color.red;
            timerGroup.overrideColor = Color.Lerp(normalColor, flashColor, blend);
        }
        else
        {
            flashPhase = 0f;
            lastUpdateTime = 0f;
            timerGroup.overrideColor = Color.white;
        }
    }

    float lastUpdateTime = 0f;

    float flashPhase = 0f;

    public void OnGoal(Team team)
    {
        if (!isServer)
        {
            Debug.LogWarning("OnGoal called on client, skipping");
            return;
        }
        RpcPlayGoalScoredSfx();
        freezeInput = true;
        // A goal from the first flick after a reset is not scored and does not switch teams. Only
        // the ball is reset; the pucks stay where they are.
        if(hitCounter == 1) // kickoff goal
        {
            Logger.Log("Kickoff goal");
            StartCoroutine(CoroutineOnGoal(team, kickoff: true));
            hitCounter = 0;
            return;
        }
        // The server writes the text directly. Clients get the new score through the SyncVar hook.
        if (team == Team.Blue)
        {
            blueScore++;
            blueScoreText.text = blueScore.ToString();
            PlayGoalEffects(Team.Blue);
        }
        else
        {
            redScore++;
            redScoreText.text = redScore.ToString();
            PlayGoalEffects(Team.Red);
        }
        // The switch happens before the game-over check, so the team also flips on the winning
        // goal. After a shot, the shot's pending switch is that flip.
        SwitchTeams();
        // Three goals win. The match is reported first, then the game-over sequence starts on
        // clients and on the server.
        if(blueScore >= 3)
        {
            ReportDedicatedMatchGameOver(Team.Blue);
            RpcGameOver(Team.Blue);
            gameOver(Team.Blue);
        }
        else if(redScore >= 3)
        {
            ReportDedicatedMatchGameOver(Team.Red);
            RpcGameOver(Team.Red);
            gameOver(Team.Red);
        }
        else
        {
            StartCoroutine(CoroutineOnGoal(team));
        }
        hitCounter = 0;

    }

    /// <summary>
    /// A server plays the effects itself and sends an RPC to clients; any other peer asks the
    /// server through the Command.
    /// </summary>
    void PlayGoalEffects(Team team)
    {
        if (isServer)
        {
            m_PlayGoalEffects(team);
            RpcPlayGoalEffects(team);
        }
        else
        {
            CmdPlayGoalEffects(team);
        }
    }
    
    [Command]
    private void CmdPlayGoalEffects(Team team)
    {
        m_PlayGoalEffects(team);
        RpcPlayGoalEffects(team);
    }

    [ClientRpc]
    private void RpcPlayGoalEffects(Team team)
    {
        m_PlayGoalEffects(team);
    }

    private void m_PlayGoalEffects(Team team)
    {
        if (team == Team.Blue)
        {
            foreach (var effect in blueGoalEffects)
            {
                effect.Play();
            }
        }
        else
        {
            foreach (var effect in redGoalEffects)
            {
                effect.Play();
            }
        }
    }

    [ClientRpc]
    private void RpcPlayGoalScoredSfx()
    {
        if (AudioManager.instance != null)
            AudioManager.instance.PlayGoalScoredSfxSequence();
    }

    [ClientRpc]
    private void RpcGameOver(Team team)
    {
        gameOver(team);
    }
    
    /// <summary>
    /// After 2 seconds, LevelLoadManager receives the winner with the red and blue scores held at
    /// that moment.
    /// </summary>
    private void gameOver(Team team)
    {
        StartCoroutine(CoroutineGameOver(team));
    }

    private IEnumerator CoroutineGameOver(Team team)
    {
        yield return new WaitForSeconds(2f);
        LevelLoadManager.instance.SetupGameOver(team , redScore , blueScore);
    }

    /// <summary>
    /// The post-launch ramp is stopped so it cannot lower the damping again. Damping rises from 0
    /// to 100 over about half a second, then there is a 2 s pause before Reset.
    /// </summary>
    IEnumerator CoroutineOnGoal(Team team, bool kickoff = false)
    {
        if(coroutinePostLaunch != null)
            StopCoroutine(coroutinePostLaunch);
        
        float t = 0;
        while(t < 1)
        {
            t += Time.deltaTime * 2;
            ball.linearDamping = Mathf.Lerp(0, 100, t);
            yield return null;
        }
        yield return new WaitForSeconds(2);
        // After a kickoff goal only the ball is reset; the pucks stay where they are.
        Reset(kickoff);
    }
    
    /// <summary>
    /// Both texts are refreshed from the current fields, whichever score changed.
    /// </summary>
    void OnScoreChanged(int oldScore, int newScore)
    {
        Logger.Log($"Score changed from {oldScore} to {newScore}");
        redScoreText.text = redScore.ToString();
        blueScoreText.text = blueScore.ToString();
    }
    
    public void Reset(bool kickoff = false)
    {
        StartCoroutine(CoroutineReset(kickoff));
    }

    IEnumerator CoroutineReset(bool kickoff = false)
    {
        // Pucks and the ball move back over 0.5 s. Only after that is freezeInput cleared, which
        // lets IsMoving report a still field again.
        float time = 0.5f;
        if (!kickoff)
        {
            foreach (Puck puck in pucks)
            {
                puck.Reset(duration: time);
            }
        }
        ball.GetComponent<Ball>().Reset(time);
        yield return new WaitForSeconds(time);
        freezeInput = false;
    }
}
