using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using Xunit;

public class AccountTests : Harness
{
    /// <summary>
    /// Read by reflection from a non-public static field, so the tests check the very key
    /// LoginManager stores the session under instead of repeating its text.
    /// </summary>
    private static readonly string AuthKey = (string)typeof(LoginManager).GetField("PlayerPrefsAuthKey", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);

    /// <summary>
    /// "u" plus ten hex digits makes an 11-character name, inside the 3 to 16 characters the login
    /// form accepts.
    /// </summary>
    private static string NewName() => "u" + Guid.NewGuid().ToString("N").Substring(0, 10);

    private static void RegisterForm(string name)
    {
        _ = Server;
        Restart();
        Open("Login");
        Do($"type usernameInputRegister {name}", "type passwordInputRegister password1", "click btnRegister");
    }

    private static string Register(string name)
    {
        RegisterForm(name);
        Until(() => Scene == "MainMenu" && Text("usernameText") != "");
        return name;
    }

    [Theory]
    [InlineData("usernameInputLogin", "", "password1", "btnLogin", "Please fill in all fields")]
    [InlineData("usernameInputLogin", "ab", "password1", "btnLogin", "Username must be between 3 and 16 characters")]
    [InlineData("usernameInputLogin", "alice", "short", "btnLogin", "Password must be between 8 and 20 characters")]
    [InlineData("usernameInputRegister", "", "", "btnRegister", "Please fill in all fields")]
    public void SignInFormChecksItsFields(string userField, string user, string pass, string button, string error)
    {
        Open("Login");
        // The password field's name is built from the username field's name: usernameInputLogin
        // gives passwordInputLogin. The error is read straight after the click, with no Until, so
        // these checks must happen before any request is sent.
        Do($"type {userField} {user}", $"type {userField.Replace("username", "password")} {pass}", $"click {button}");
        Assert.Equal(error, Text("error_txt"));
        Assert.Equal("Login", Scene);
    }

    [Fact]
    public void RegisterOpensMainMenuWithTheNewProfile()
    {
        string name = Register(NewName());
        Assert.Equal(name, Text("usernameText"));
        Assert.Equal("0 CC", Text("ccText"));
        Assert.Equal("0 RC", Text("rcText"));
        Assert.Equal(LoginManager.AuthToken, PlayerPrefs.GetString(AuthKey));

        // Without the saved token, the restart in RegisterForm stays on Login instead of resuming,
        // so the same name is submitted again and the server's duplicate-name answer is shown.
        PlayerPrefs.DeleteAll();
        RegisterForm(name);
        Until(() => Text("error_txt") != "");
        Assert.Equal("Username is already taken", Text("error_txt"));
    }

    [Fact]
    public void SignInTakesTheRightPasswordOnly()
    {
        string name = Register(NewName());
        PlayerPrefs.DeleteAll();
        Restart();
        Open("Login");
        Do($"type usernameInputLogin {name}", "type passwordInputLogin wrongpass1", "click btnLogin");
        Until(() => Text("error_txt") != "");
        Assert.Equal("Invalid username or password", Text("error_txt"));
        Do("type passwordInputLogin password1", "click btnLogin");
        Until(() => Scene == "MainMenu" && Text("usernameText") == name);
    }

    [Fact]
    public void ALaterStartResumesTheSavedSession()
    {
        string name = Register(NewName());
        Restart();
        Open("Login");
        Until(() => Scene == "MainMenu" && Text("usernameText") == name);

        StopServer();
        _ = Server;
        Restart();
        Open("Login");
        // After StopServer and a new read of Server, the saved token is expected to be refused, so
        // the saved key must be cleared and, half a second later, the scene must still be Login.
        Until(() => PlayerPrefs.GetString(AuthKey) == "");
        Shell.Frames(0.5f);
        Assert.Equal("Login", Scene);
    }

    [Fact]
    public void ReadingTheProfileRefreshesTheStats()
    {
        Register(NewName());
        // The label is spoiled first, so only a refresh caused by reading CurrentUser can bring
        // back 0 RC.
        Shell.Find<TMPro.TMP_Text>("rcText").text = "stale";
        Assert.NotNull(LoginManager.CurrentUser);
        Until(() => Text("rcText") == "0 RC");
    }

    [Fact]
    public void RcPacksAreHandedBack()
    {
        Register(NewName());
        string packs = null;
        LoginManager.instance.GetRcPacks((ok, error, text) => packs = text);
        Until(() => packs != null);
        Assert.Contains("usd_50", packs);
    }

    [Fact]
    public void BuyingRcNeedsAPaidPurchase()
    {
        Register(NewName());
        Do("click btnShop", "click btnBuyUsd5");
        string error = null;
        LoginManager.instance.PurchaseRcPack("usd_20", (ok, err) => error = err);
        Until(() => error != null);
        Assert.Contains("Payment not completed", error);
        Do("click btnBackFromShop");
        Assert.Equal("0 RC", Text("rcText"));

        // Paid is reset in finally, so a failing assertion still leaves later purchases unpaid.
        // The usd_5 pack is worth 500 RC and a new account starts at 0, so the label must reach
        // 500 RC.
        Server.Paid = true;
        try
        {
            Do("click btnShop", "click btnBuyUsd5");
            Do("click btnBackFromShop");
            Until(() => Text("rcText") == "500 RC");
        }
        finally { Server.Paid = false; }
    }

    [Fact]
    public void PurchaseIsCheckedBeforeItIsSent()
    {
        string error = null;
        Open("Login");
        LoginManager.instance.PurchaseRcPack("usd_5", (ok, err) => error = err);
        // Asserted with no wait: both refusals arrive through the callback at once, one for a
        // missing sign-in and one for usd_7, which is not a known pack id.
        Assert.Equal("Not signed in", error);
        Register(NewName());
        LoginManager.instance.PurchaseRcPack("usd_7", (ok, err) => error = err);
        Assert.StartsWith("Invalid pack", error);
    }

    [Fact]
    public void ServerErrorsReachTheCaller()
    {
        _ = Server;
        Open("Login");
        string UserError()
        {
            // AuthToken's setter is reached through reflection. An unknown token makes the server
            // answer Invalid token, and afterwards the stored token is expected to be empty.
            typeof(LoginManager).GetProperty(nameof(LoginManager.AuthToken)).SetValue(null, "unknown");
            string error = null;
            LoginManager.instance.GetUserData((ok, err, user) => error = err);
            Until(() => error != null);
            return error;
        }
        Assert.Contains("Invalid token", UserError());
        Assert.Equal("", LoginManager.AuthToken);

        StopServer();
        Assert.Equal("Cannot connect to destination host", UserError());

        // Accepts a single connection on port 2612, reads one chunk of the request without parsing
        // it, and writes a fixed raw HTTP reply that closes the connection. Content-Length uses
        // body.Length, which equals the byte count only because the body is ASCII. Stopping the
        // listener in finally frees the port for the next call.
        void Answer(string status, string body, Action request)
        {
            var listener = new TcpListener(IPAddress.Loopback, 2612);
            listener.Start();
            listener.BeginAcceptTcpClient(r =>
            {
                using var client = listener.EndAcceptTcpClient(r);
                var stream = client.GetStream();
                _ = stream.Read(new byte[4096]);
                stream.Write(Encoding.ASCII.GetBytes($"HTTP/1.1 {status}\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n{body}"));
            }, null);
            try { request(); }
            finally { listener.Stop(); }
        }
        Answer("200 OK", "", () => Assert.Equal("Empty response from server", UserError()));
        Answer("502 Bad Gateway", "<html>Bad Gateway</html>", () =>
        {
            Do("type usernameInputLogin alice", "type passwordInputLogin password1", "click btnLogin");
            Until(() => Text("error_txt") != "");
        });
        Assert.Equal("Request failed", Text("error_txt"));
        Assert.True(Shell.Find<UnityEngine.UI.Button>("btnLogin").interactable);
    }

    [Fact]
    public void MatchmakerTeamIsParsed()
    {
        // Team names are trimmed and matched regardless of case: " Blue " gives Team.Blue, an
        // unknown name gives null, and ClearMatchYourTeam resets a set team to null.
        LoginManager.SetMatchYourTeam(" Blue ");
        Assert.Equal(Team.Blue, LoginManager.MatchYourTeam);
        LoginManager.SetMatchYourTeam("green");
        Assert.Null(LoginManager.MatchYourTeam);
        LoginManager.SetMatchYourTeam("red");
        LoginManager.ClearMatchYourTeam();
        Assert.Null(LoginManager.MatchYourTeam);
    }

    [Fact]
    public void MainMenuMovesBetweenScreensAndQuits()
    {
        Register(NewName());
        Assert.Equal("v " + Application.version, Text("txtVersion"));
        Do("click btnPlay");
        Assert.NotNull(Shell.Find<UnityEngine.UI.Button>("btnPlayMatch"));
        Do("click btnBackFromModes", "click btnShop");
        Assert.NotNull(Shell.Find<UnityEngine.UI.Button>("btnBuyUsd50"));
        Assert.Throws<ArgumentException>(() => Shell.Find<TMPro.TMP_Text>("usernameText"));
        Do("click btnBackFromShop", "click btnQuit");
        Assert.True(EngineHost.QuitRequested);
    }

    [Fact]
    public void MainMenuWithoutSignInGoesBackToLogin()
    {
        Open("MainMenu");
        EngineHost.Frame(Shell.FrameTime);
        Assert.Equal("Login", Scene);
    }

    [Fact]
    public void CoinAmountsAreShortenedAboveAThousand()
    {
        // 1299 gives 1.2K rather than 1.3K, so the digit after the point is cut off, not rounded.
        // 999 stays unshortened.
        Assert.Equal("999", CoinHelper.FormatString(999));
        Assert.Equal("1.2K", CoinHelper.FormatString(1299));
        Assert.Equal("3.4M", CoinHelper.FormatString(3_450_000));
    }
}
