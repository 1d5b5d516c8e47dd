/*
 * Checks the match reports a dedicated server sends to the stub game server. Each test sets a
 * match id and secret, opens Game in server mode, drives it by shell commands, then reads the
 * stub's stored fields or the console log.
 */
using System;
using System.Text.Json;
using UnityEngine;
using Xunit;

public class DedicatedTests : Harness
{
    private static int Start(int matchId, string secret)
    {
        // Reading Server starts the shared stub on first use, so it is listening before reporting
        // is configured.
        _ = Server;
        GameManager.ConfigureDedicatedMatchReporting(matchId, secret);
        Scenes.ServerMode = true;
        Open("Game");
        return matchId;
    }

    private static string Field(int id, string name) =>
        Server.Matches.TryGetValue(id, out var m) && m.TryGetValue(name, out var v) ? v.ToString() : null;

    [Fact]
    public void DedicatedServerReportsJoinsGameOverAndRoomClosed()
    {
        int id = Start(new System.Random().Next(1000, 1_000_000), Secret);
        string log = Log(() =>
        {
            Do("join");
            Until(() => Field(id, "status") == "1" && Field(id, "red_joined_at") != null);
            Do("join");
            Until(() => Field(id, "status") == "2" && Field(id, "blue_joined_at") != null);

            GameManager.instance.redScore = 2;
            GameManager.instance.hitCounter = 2;
            // With red at two goals and two hits counted, the ball at y 5.3 gives red its third
            // goal and ends the match.
            GameManager.instance.ball.transform.position = new Vector3(0, 5.3f);
            Until(() => Field(id, "winner") == "red");
            Assert.Equal("3", Field(id, "status"));
            Until(() => LevelLoadManager.instance.gameOverPanel.activeSelf);
            Assert.Equal("Red wins", Text("txtWinner"));

            Do("stop");
            Assert.Equal("-1", Field(id, "status"));
            GameManager.ReportDedicatedMatchRoomClosed();
        });
        // Five successful reports are expected: both joins, the win, the stop and the closed room.
        Assert.Equal(5, log.Split("Dedicated match PATCH success").Length - 1);
        Assert.DoesNotContain("Exception", log);
    }

    [Fact]
    public void WrongSecretIsRefusedAndLoggedAsFailed()
    {
        Start(new System.Random().Next(1000, 1_000_000), "wrong");
        string log = Log(() => Do("stop"));
        Assert.Contains("Dedicated match PATCH failed: 401", log);
    }

    [Fact]
    public void NoMatchIdOrNoSecretSendsNothing()
    {
        GameManager.ConfigureDedicatedMatchReporting(9);
        // Called without a secret argument, the secret is left empty.
        Assert.Equal("", GameManager.DedicatedMatchSecret);
        Start(0, Secret);
        string log = Log(() => Do("join", "join", "stop"));
        Assert.DoesNotContain("PATCH", log);
    }
}
