/*
 * Shows player names, whose turn it is and the turn countdown, reading GameManager.instance every
 * frame. Nothing updates until NetPlayer.localPlayer exists. The first frame after that runs
 * SwitchTeams once, and later frames run it whenever SelectedTeam differs from prevTeam.
 * SwitchTeams tints the timer bar and fades the turn caption. UpdateTurnTimer sets the bar width,
 * the countdown text and the pie fill on the active team's widgets and blanks the other team's.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class GameCanvas : MonoBehaviour
{
    public static GameCanvas instance;

    public EventTrigger gameInputPanel;
    public Image turnTimerSliderTransform;
    public TMP_Text blueTurnTimer;
    [FormerlySerializedAs("txtTurnTimer")] public TMP_Text redTurnTimer;
    public TMP_Text redName;
    public TMP_Text blueName;
    public TMP_Text txtWhosTurn;
    public Image blueTurnTimerRound;
    [FormerlySerializedAs("turnTimerRound")] public Image redTurnTimerRound;
    public GameObject waitingForOpponentPanel;
    public Color redColor = Color.red;
    public Color blueColor = Color.blue;

    private Team prevTeam;
    private bool init;
    
    private void Awake()
    {
        instance = this;
        // The waiting panel stays visible until HideWaitingForOpponentPanel is called.
        ShowWaitingForOpponentPanel();
    }

    private void Start()
    {
        redName.text = GameManager.RedPlayer.Name;
        blueName.text = GameManager.BluePlayer.Name;
    }

    public void ShowWaitingForOpponentPanel()
    {
        waitingForOpponentPanel.SetActive(true);
    }

    public void HideWaitingForOpponentPanel()
    {
        waitingForOpponentPanel.SetActive(false);
    }
    
    private void Update()
    {
        UpdateTurnTimer();
    }

    private void UpdateTurnTimer()
    {
        if (NetPlayer.localPlayer == null)
        {
            return;
        }

        if (!init)
        {
            // Forces an initial tint and caption, since prevTeam starts at the enum's default and
            // may already match SelectedTeam.
            init = true;
            SwitchTeams();
        }
        
        // With turnTimer 30 and turnTimerCounter 12, progress is 0.6 and the text below shows 18;
        // a zero turnTimer makes this division non-finite.
        float progress = 1 - (GameManager.instance.turnTimerCounter / GameManager.instance.turnTimer);

        if (prevTeam != GameManager.instance.SelectedTeam)
        {
            SwitchTeams();
            prevTeam = GameManager.instance.SelectedTeam;
        }

        turnTimerSliderTransform.transform.localScale = new Vector3(progress, 1, 1);
        // F0 rounds to whole seconds, so 17.6 shows as 18.
        string timerText = (GameManager.instance.turnTimer - GameManager.instance.turnTimerCounter).ToString("F0");
        
        // Timer txt
        if (GameManager.instance.SelectedTeam == Team.Red)
        {
            if (redTurnTimer != null) redTurnTimer.text = ":" + timerText;
            if (blueTurnTimer != null) blueTurnTimer.text = string.Empty;
        }
        else
        {
            if (blueTurnTimer != null) blueTurnTimer.text = ":" + timerText;
            if (redTurnTimer != null) redTurnTimer.text = string.Empty;
        }
        
        // Timer pie chart
        if (GameManager.instance.SelectedTeam == Team.Red)
        {
            if (redTurnTimerRound != null) redTurnTimerRound.fillAmount = progress;
            if (blueTurnTimerRound != null) blueTurnTimerRound.fillAmount = 0;
        }
        else
        {
            if (blueTurnTimerRound != null) blueTurnTimerRound.fillAmount = progress;
            if (redTurnTimerRound != null) redTurnTimerRound.fillAmount = 0;
        }
    }

    private void SwitchTeams()
    {
        // Captured as a local so the caption set in the fade callback reflects the team at switch
        // time.
        bool isMyTurn = GameManager.instance.SelectedTeam == NetPlayer.localPlayer.myTeam;
        Color targetColor = GameManager.instance.SelectedTeam == Team.Red ? redColor : blueColor;
        
        // Slider
        turnTimerSliderTransform.DOColor(targetColor ,0.5f);
        
        // Text
        if (txtWhosTurn != null) txtWhosTurn.DOFade(0, 0.25f).OnComplete(() =>
        {
            txtWhosTurn.text = isMyTurn ? "Your Turn" : "Opponent's Turn";
            txtWhosTurn.DOFade(1, 0.25f);
        });
    }
}
