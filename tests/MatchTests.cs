/*
 * Plays the Game scene through pointer and shell commands and checks the match rules: join order,
 * aiming and shooting by drag, turns and their timer, goals and field resets, the end of the
 * match, ball sounds and the dev settings. At, Shoot and BallInto turn world positions and scores
 * into the input and state the tests need.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class MatchTests : Harness
{
    private static GameManager Gm => GameManager.instance;
    private static Puck PuckOf(string name) => Shell.Find<Puck>(name);

    /// <summary>A pointer command at the screen point where the camera shows that world point.</summary>
    private static string At(string verb, Vector3 world)
    {
        var p = Camera.main.WorldToScreenPoint(world);
        // Invariant formatting keeps a dot as the decimal separator whatever the current culture.
        return FormattableString.Invariant($"{verb} {p.x} {p.y}");
    }

    private static void Shoot(Puck puck, float pullY)
    {
        var start = puck.transform.position;
        // Presses on the puck, drags pullY along y and releases there, so a negative pull drags
        // downward.
        Do(At("down", start), At("drag", start + new Vector3(0, pullY)), At("up", start + new Vector3(0, pullY)));
    }

    private static void BallInto(float goalY, int hitCounter)
    {
        // The hit count is set before the ball moves because it decides whether the goal counts,
        // as the kickoff test shows.
        Gm.hitCounter = hitCounter;
        Gm.ball.transform.position = new Vector3(0, goalY);
        Shell.Frames(0.1f);
    }

    [Fact]
    public void PlayersJoinAsRedThenBlue()
    {
        Open("Game");
        Assert.Equal("Waiting for opponent...", Text("txtWaiting"));
        Do("join");
        var players = UnityEngine.Object.FindObjectsOfType<NetPlayer>();
        Assert.Equal(new[] { Team.Red, Team.Blue }, players.Select(p => p.myTeam));
        // Red's puck shows in the upper half, so the second player's view is turned over.
        Assert.True(Camera.main.WorldToScreenPoint(PuckOf("RedPuck1").transform.position).y > Screen.height / 2, "Blue's view is flipped");
        Assert.True(Gm.gameStarted);
        Assert.Throws<ArgumentException>(() => Text("txtWaiting"));
        Assert.Equal("Ann", Text("redName"));
        Assert.Equal("Bo", Text("blueName"));
    }

    [Fact]
    public void DragAimsAndReleaseShootsAgainstIt()
    {
        Open("Game");
        var puck = PuckOf("RedPuck2");
        var start = puck.transform.position;
        // Pressing a little off the puck still selects it.
        Do(At("down", start + new Vector3(0.3f, 0.2f)));
        Assert.True(puck == GameManager.SelectedPuck);
        Do(At("drag", start + new Vector3(0, -8)));
        // A drag of 8 units is cut to puckDragClampMax.
        Assert.Equal(Gm.puckDragClampMax, puck.lineEnd.magnitude, 3);
        Assert.True(Camera.main.orthographicSize > 6, "the camera stretches");
        Do(At("up", start + new Vector3(0, -8)));
        // The shot goes against the drag: pulled down, the puck moves up faster than 5.
        Assert.True(puck.rb.linearVelocity.y > 5);
        Assert.Equal(1, Gm.hitCounter);
        Until(() => Mathf.Abs(Camera.main.orthographicSize - 5) < 0.01f);
    }

    [Fact]
    public void PickTakesTheClosestOwnPuckOnYourTurnOnly()
    {
        Open("Game");
        // A pull of 0.5 is too short, so the release cancels and counts no hit.
        Shoot(PuckOf("RedPuck1"), -0.5f);
        Assert.True(GameManager.NoPuckSelected, "a short drag cancels");
        Assert.Equal(0, Gm.hitCounter);
        // On red's turn, a press on a blue puck picks RedPuck2, the nearest red one.
        Do(At("down", PuckOf("BluePuck2").transform.position));
        Assert.True(PuckOf("RedPuck2") == GameManager.SelectedPuck);
        // During blue's turn a press on a red puck leaves the selection as it was.
        Gm.SelectedTeam = Team.Blue;
        Do(At("down", PuckOf("RedPuck1").transform.position));
        Assert.True(PuckOf("RedPuck2") == GameManager.SelectedPuck);
    }

    [Fact]
    public void TurnPassesAfterTheShotAndWhenTheTimerRunsOut()
    {
        Open("Game");
        Do("join");
        // Over ten seconds of frames run out red's turn, handing it to blue with a whistle.
        string log = Log(() => Shell.Frames(10.2f));
        Assert.Equal(Team.Blue, Gm.SelectedTeam);
        Assert.Contains("refereeWhistle", log);
        Assert.Equal("Your Turn", Text("txtWhosTurn"));
        Assert.Equal(":10", Text("blueTurnTimer"));
        log = Log(() => Shell.Frames(7));
        // One beep per second: seven seconds take the timer from :10 to :3.
        Assert.Equal(7, log.Split("timerBeep").Length - 1);
        Assert.Equal(":3", Text("blueTurnTimer"));
        Assert.True(Shell.Find<TMPro.TMP_Text>("blueTurnTimer").color.g < 0.9f, "the last 5 s flash red");
        Shoot(PuckOf("BluePuck2"), 3);
        Until(() => Gm.SelectedTeam == Team.Red);
        Shell.Frames(0.5f);
        Assert.Equal("Opponent's Turn", Text("txtWhosTurn"));
    }

    [Fact]
    public void GoalScoresForThatGoalsTeamAndResetsTheField()
    {
        Open("Game");
        Do("join");
        Shoot(PuckOf("RedPuck2"), -3);
        var puck = PuckOf("RedPuck1");
        var start = puck.transform.position;
        // RedPuck1 is moved up one unit so the goal's reset can be seen putting it back.
        puck.transform.position = start + new Vector3(0, 1);
        BallInto(5.3f, 2);
        Assert.Equal(1, Gm.redScore);
        Assert.Equal("1", Text("redScoreText"));
        Assert.True(Gm.redGoalEffects[0].isPlaying);
        Until(() => Gm.ball.transform.position.magnitude < 0.01f);
        Assert.Equal(start, puck.transform.position);
        Until(() => !GameManager.isMoving);
        Shell.Frames(0.2f);
        Assert.Equal(Team.Blue, Gm.SelectedTeam);

        BallInto(-5.3f, 2);
        Assert.Equal(1, Gm.blueScore);
    }

    [Fact]
    public void KickoffGoalIsNotCountedAndLeavesThePucks()
    {
        Open("Game");
        Do("join");
        var puck = PuckOf("RedPuck1");
        var moved = puck.transform.position + new Vector3(0, 1);
        puck.transform.position = moved;
        // One hit means the kickoff shot, and such a goal neither counts nor resets the pucks.
        BallInto(5.3f, 1);
        Until(() => Gm.ball.transform.position.magnitude < 0.01f);
        Shell.Frames(1);
        Assert.Equal(0, Gm.redScore);
        Assert.Equal(moved, puck.transform.position);
    }

    [Fact]
    public void ThreeGoalsEndTheMatch()
    {
        Open("Login");
        Open("Game");
        Do("join");
        Gm.blueScore = 2;
        // Blue's third goal ends the match, shown as 0 - 3.
        BallInto(-5.3f, 2);
        Shell.Frames(2);
        Assert.Equal("Blue wins", Text("txtWinner"));
        Assert.Equal("0 - 3", Text("txtScore"));
        Do("click btnMainMenu");
        Assert.Equal("MainMenu", Scene);
    }

    [Fact]
    public void PuckInAGoalIsPutBackOnceTheFieldStops()
    {
        Open("Game");
        var puck = PuckOf("RedPuck1");
        puck.transform.position = new Vector3(0, -4);
        puck.rb.linearVelocity = new Vector2(0, -4);
        // The puck slides into the goal area past y -4.9, then must come back above -4.4 once
        // nothing moves.
        Until(() => puck.transform.position.y < -4.9f);
        Until(() => !GameManager.isMoving && puck.transform.position.y > -4.4f);
    }

    [Fact]
    public void BallReactsToWallsAndGoals()
    {
        Open("Game");
        Do("join");
        var ball = Gm.ball;
        // Without damping, an outgoing speed above 1 shows the wall pushed the ball back harder
        // than it arrived.
        ball.linearDamping = 0;
        ball.transform.position = new Vector3(2.1f, 0);
        ball.linearVelocity = new Vector2(1, 0);
        string log = Log(() => Shell.Frames(0.3f));
        Assert.True(ball.linearVelocity.x < -1.001f, "pushed off the right wall");
        Assert.Contains("wallHits_", log);
        Assert.Contains("at volume 0.2", log);
        // A ball at rest at y 3.5 is near a goal, which starts the crowd sound.
        log = Log(() => { ball.linearVelocity = Vector2.zero; ball.transform.position = new Vector3(0, 3.5f); Shell.Frames(0.1f); });
        Assert.Contains("crowdAmbientNoiseNearGoal", log);
    }

    [Fact]
    public void DevSettingsChangeTheGameAtOnce()
    {
        Open("Game");
        Shell.Frames(1.1f);
        Assert.Equal(new[] { "Puck Force", "Puck Launch Max Length", "Puck Launch Min Length", "Ball Drag", "Puck Mass", "Puck Drag" },
            Enumerable.Range(0, 6).Select(i => Text($"txtTitle[{i}]")));
        Do("type inputValue[0] 100");
        Assert.Equal(100, Gm.puckForce);
        Do("type inputValue[4] 500");
        // A mass of 500 is entered, but 50 is both kept and written back to the field.
        Assert.Equal(50, Gm.puckMass);
        Assert.Equal("50", Shell.Find<TMPro.TMP_InputField>("inputValue[4]").text);
    }
}
