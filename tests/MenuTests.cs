/*
 * Drives the main menu scene through the host's command lines (click, type, toggle, frames) and
 * checks panels, labels and singleton state afterwards. The login tests cover the guest, email and
 * Facebook routes, restarting on the same data folder to see what a stored id brings back. Others
 * cover practice options and their stakes, the how-to-play steps, the store's purchases and video
 * rewards, invites and the slide-out menu. Panels count as open when they are found by name, and
 * messages and balances are read through the standby and coin labels.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The main menu (MenuScene), driven as the host drives it.
public class MenuTests : GameTest
{
    /// <summary>
    /// Null while standByPanel is not found, so comparing with a message also checks that the panel
    /// is showing.
    /// </summary>
    private static string StandBy => Find("standByPanel") != null ? Find("standByText").GetComponent<Text>().text : null;

    private static string Coins => Find("coinsText").GetComponent<Text>().text;

    private static bool Open(string panel) => Find(panel) != null;

    /// <summary>
    /// Throws if the named object is not found, so the button must be on an open panel.
    /// </summary>
    private static bool Interactable(string button) => Find(button).GetComponent<Button>().interactable;

    /// <summary>
    /// Opens the email registration form, fills its three inputs and submits.
    /// </summary>
    private static void Register(string email, string password, string name)
    {
        Run("click MenuController OnOpenRegisterWithEmail", "type emailRegisterInput " + email, "type passwordRegisterInput " + password,
            "type registerDisplayNameInput " + name, "click MenuController OnRegister");
    }

    [Fact]
    public void AGuestLogsInAndTheNextRunLogsBackInWithTheServersBalance()
    {
        Start("MenuScene");
        Run("click loginAsGuestButton", "type guestDisplayNameInput Ann", "click MenuController OnCreateGuestLogin");
        Assert.False(Open("loginPanel"));
        Assert.Equal("Ann", Find("userStatusButton").GetComponentInChildren<Text>().text);
        // The 30 coins go straight to the server, so the balance shown after the restart must come
        // from the server's record.
        GameServer.Instance.AddCoins(AccountController.Instance.uuId, 30);

        Restart();
        Start("MenuScene");
        Frames(1);
        Assert.False(Open("loginPanel"));
        Assert.Equal(AccountController.UserTypes.Guest, AccountController.Instance.UserType);
        Assert.Equal("¢ : 30", Coins);

        // A stored guest id logs straight back in, with no name asked.
        Run("click userStatusButton", "click MenuController OnOpenLoginAsGuest");
        Assert.False(Open("guestLoginPanel"));
        Assert.Equal("player1", AccountController.Instance.uuId);
    }

    [Fact]
    public void AnEmailAccountRegistersThenAWrongPasswordGoesOfflineAndTheRightOneLogsIn()
    {
        Start("MenuScene");
        Register("ann@example.com", "pw1", "Ann");
        Assert.Equal(AccountController.UserTypes.Email, AccountController.Instance.UserType);
        // A second registration of the same email with another password ends on the login error.
        Register("ann@example.com", "pw2", "Other");
        Assert.Equal("Error logging in", StandBy);

        Run("click MenuController OnOpenLoginWithEmail");
        // The form is pre-filled with the first registration's credentials, not the rejected
        // second pair.
        Assert.Equal("ann@example.com", Find("emailLoginInput").GetComponent<InputField>().text);
        Assert.Equal("pw1", Find("passwordLoginInput").GetComponent<InputField>().text);
        Run("type passwordLoginInput wrong", "click MenuController OnLoginWithEmail");
        Assert.Equal("Error logging in", StandBy);
        // A wrong password both shows the error and leaves the user Offline rather than NotLogin.
        Assert.Equal(AccountController.UserTypes.Offline, AccountController.Instance.UserType);

        // Reopening the form refills pw1, so submitting without typing logs back in.
        Run("click MenuController OnOpenLoginWithEmail", "click MenuController OnLoginWithEmail");
        Assert.Equal(AccountController.UserTypes.Email, AccountController.Instance.UserType);
    }

    [Fact]
    public void TheFacebookLoginIsRefused()
    {
        Start("MenuScene");
        Run("click loginWithFacebookButton");
        Assert.False(Open("loginPanel"));
        // The panel closes at once, but the error appears only after two frames.
        Frames(2);
        Assert.Equal("Error logging in", StandBy);
        Assert.True(FacebookManager.Instance.IsLoggedInError);
        Assert.Equal(AccountController.UserTypes.NotLogin, AccountController.Instance.UserType);
    }

    [Fact]
    public void TheStoredIdPicksTheLoginRoutesAndSignOutAndOfflineLeave()
    {
        Start("MenuScene");
        // Before any login, all three routes can be chosen.
        Assert.True(Interactable("loginAsGuestButton") && Interactable("loginWithEmailButton") && Interactable("loginWithFacebookButton"));
        Register("ann@example.com", "pw1", "Ann");
        Run("click userStatusButton");
        Assert.True(Interactable("offlineButton"));
        // Once logged in by email, the status panel offers Offline and not another email login.
        Assert.False(Interactable("loginWithEmailButton"));

        Run("click MenuController OnSignOut", "frames 1");
        Assert.Equal("Signed out", StandBy);
        Restart();
        Start("MenuScene");
        // After sign-out and a restart, the stored id leaves only the email route enabled.
        Assert.True(Open("loginPanel"));
        Assert.False(Interactable("loginAsGuestButton"));
        Assert.True(Interactable("loginWithEmailButton"));
        Assert.False(Interactable("loginWithFacebookButton"));

        Run("click offlineButton");
        Assert.Equal(AccountController.UserTypes.Offline, AccountController.Instance.UserType);
        // Going offline also disables the reward claim button.
        Assert.False(Find("MenuController").GetComponent<MenuController>().claimButton.interactable);
        Assert.False(Open("loginPanel"));

        // Setting UserId directly and reopening the dialog switches the enabled route from email
        // to Facebook.
        AccountController.Instance.UserId = "12345";
        Run("click MenuController StartLoginDialog");
        Assert.True(Interactable("loginWithFacebookButton"));
        Assert.False(Interactable("loginWithEmailButton"));
    }

    [Fact]
    public void PracticeLoadsTheSavedOptionsAndPlayOpensTheTableWithTheChosenOnes()
    {
        Start("MenuScene");
        Run("click MenuController OnPracticeClick", "click MenuController OnAdvance");
        Assert.True(Open("optionsPanel"));
        // With no options saved yet, the draw mode with double six and the 50-point score are
        // preselected.
        Assert.True(Find("double6Draw").GetComponent<Toggle>().isOn);
        Assert.True(Find("score50").GetComponent<Toggle>().isOn);

        Run("toggle double9Block on", "toggle score3of5 on", "click MenuController OnPlayClick");
        Assert.Equal("GameScene", Engine.ActiveScene);
        Assert.Equal(GameGlobal.Doubles.Nine, GameGlobal.MaxDouble);
        Assert.Equal(GameGlobal.GameModes.BLOCK, GameGlobal.GameMode);
        Assert.Equal(GameGlobal.ScoreModes.ROUND, GameGlobal.ScoreMode);
        // ADVANCE comes from OnAdvance, and a practice game carries no stake.
        Assert.Equal(GameGlobal.CPULevels.ADVANCE, GameGlobal.CPULevel);
        Assert.Equal(0, GameGlobal.BidAmount);

        // The saved options come back as they were.
        Start("MenuScene");
        // MaxDouble is changed first so the assertion proves OnPracticeClick reloads the saved
        // Nine.
        GameGlobal.MaxDouble = GameGlobal.Doubles.Six;
        Run("click MenuController OnPracticeClick");
        Assert.Equal(GameGlobal.Doubles.Nine, GameGlobal.MaxDouble);
        // score3of5 is stored as a MaxScore of 3.
        Assert.Equal(3, GameGlobal.MaxScore);
        Assert.Equal(GameGlobal.GameModes.BLOCK, GameGlobal.GameMode);
        Assert.Equal(GameGlobal.CPULevels.ADVANCE, GameGlobal.CPULevel);
        Run("click MenuController OnBeginner");
        Assert.True(Find("score3of5").GetComponent<Toggle>().isOn);
        Assert.True(Find("double9Block").GetComponent<Toggle>().isOn);
        Run("click MenuController OnCloseOptionsClick", "click MenuController OnClosePracticeClick");
        Assert.False(Open("optionsPanel") || Open("practicePanel"));
    }

    [Fact]
    public void TheStakeFollowsTheScoreAndTheDrawToggleForcesDoubleSix()
    {
        Start("MenuScene");
        // The stakes below hold for two players: a point game of 50, 100 or 150 stakes 5, 10 or
        // 15, and a round game of 2 of 3, 3 of 5 or 4 of 7 stakes 5, 10 or 15.
        GameGlobal.NumberOfPlayers = 2;
        Run("click MenuController OpenOptions");
        foreach ((string toggle, int score, int bid) in new[] { ("score50", 50, 5), ("score100", 100, 10), ("score150", 150, 15), ("score2of3", 2, 5), ("score3of5", 3, 10), ("score4of7", 4, 15) })
        {
            Run("toggle " + toggle + " on", "toggle double6Draw on", "click MenuController SetOptions");
            Assert.Equal(score, GameGlobal.MaxScore);
            Assert.Equal(bid, GameGlobal.BidAmount);
            // Round scores are stored as the number of rounds (2, 3 or 4), which is below 50, so
            // they give ROUND and the point scores give POINT.
            Assert.Equal(score < 50 ? GameGlobal.ScoreModes.ROUND : GameGlobal.ScoreModes.POINT, GameGlobal.ScoreMode);
            Assert.Equal(GameGlobal.GameModes.DRAW, GameGlobal.GameMode);
            Assert.Equal(GameGlobal.Doubles.Six, GameGlobal.MaxDouble);
        }
    }

    [Fact]
    public void HowToPlayStepsThroughItsThreePanelsAndOutAtEachEnd()
    {
        Start("MenuScene");
        // Next moves through steps 1, 2 and 3, and a Next on step 3 closes the whole panel.
        Run("click MenuController OnHowToPlay", "click MenuController OnNextClick");
        Assert.True(Open("step2Panel") && !Open("step1Panel"));
        Run("click MenuController OnNextClick");
        Assert.True(Open("step3Panel"));
        Run("click MenuController OnNextClick");
        Assert.False(Open("howToPlayPanel"));

        Run("click MenuController OnHowToPlay", "click MenuController OnNextClick", "click MenuController OnPreviousClick");
        Assert.True(Open("step1Panel"));
        // Previous on step 1 closes the panel as well.
        Run("click MenuController OnPreviousClick");
        Assert.False(Open("howToPlayPanel"));
    }

    [Fact]
    public void TheStoreWaitsForALoginAndPaysOnlyPaidPurchasesAndWatchedVideos()
    {
        Start("MenuScene");
        Run("click MenuController OnCloseLogins", "click MenuController OnStoreClick");
        // Asking for the store while logged out shows this message and opens the login panel
        // instead.
        Assert.Equal("You need to be online for this", StandBy);
        Assert.True(Open("loginPanel"));
        Assert.False(Open("storePanel"));
        Run("click loginAsGuestButton", "type guestDisplayNameInput Ann", "click MenuController OnCreateGuestLogin");
        // The guest login completes the pending request and the store opens.
        Assert.True(Open("storePanel"));

        Run("click MenuController Buy500Coins");
        // Without PayNextPurchase the purchase is not paid, so the balance stays at 0.
        Assert.Equal(0, CoinManager.Instance.Coins);
        Run("click MenuController OnStoreClick");
        AppStore.PayNextPurchase();
        Run("click MenuController Buy2000Coins");
        Assert.Equal(2000, CoinManager.Instance.Coins);
        // A paid purchase lands both in CoinManager and in the server's record for this player.
        Assert.Equal(2000, GameServer.Instance.GetPlayer(AccountController.Instance.uuId).coins);

        Run("click MenuController OnStoreClick", "click claimButton");
        Assert.False(Open("storePanel"));
        // Claiming closes the store, and after 61 frames the video reward has added 25: 2000 + 25
        // = 2025.
        Frames(61);
        Assert.Equal(2025, CoinManager.Instance.Coins);
        Assert.Equal("¢ : 2025", Coins);

        AdNetwork.HasVideo = false;
        Run("click MenuController OnStoreClick", "click claimButton", "frames 61");
        // With no video the same steps show this message, and the balance stays at 2025.
        Assert.Equal("No video available now, try again later", StandBy);
        Assert.Equal(2025, CoinManager.Instance.Coins);

        Run("click MenuController OnStoreClick", "click MenuController OnCloseStoreClick");
        Assert.False(Open("storePanel"));

        // A later login from the status button does not open the store again.
        Run("click userStatusButton");
        Register("ann@example.com", "pw", "Ann");
        Assert.Equal(AccountController.UserTypes.Email, AccountController.Instance.UserType);
        Assert.False(Open("storePanel"));
    }

    [Fact]
    public void InvitesGoToTheDeviceBySmsAndFacebookRefuses()
    {
        Start("MenuScene");
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        // Console output is captured to read the URL the menu opens, and it is restored in finally
        // even if Run throws.
        try
        {
            Run("click MenuController OnShowInviteFriends", "click MenuController OnInviteSMSFriends");
        }
        finally
        {
            Console.SetOut(console);
        }
        // The SMS link carries the invitation as a percent-encoded body.
        Assert.Contains("OpenURL: sms:?body=Let%27s%20play%20dominoes", output.ToString());
        Assert.False(Open("invitePanel"));

        Run("click MenuController OnShowInviteFriends", "click MenuController OnInviteFBFriends");
        // The Facebook invite goes through the Facebook login, which fails.
        Assert.True(FacebookManager.Instance.IsLoggedInError);
        Run("click MenuController OnShowInviteFriends", "click MenuController OnCloseInviteFriends");
        Assert.False(Open("invitePanel"));
    }

    [Fact]
    public void TheMenuSlidesOutAndExitEndsTheProgram()
    {
        Start("MenuScene");
        Run("click MenuController OnMenuClick", "click MenuController OnCloseMenu");
        Assert.True(Open("menuPanel"));
        // OnCloseMenu leaves menuPanel open while it slides out, and it is gone after 31 frames.
        Frames(31);
        Assert.False(Open("menuPanel"));
        Run("click MenuController OnExitClick");
        // Exit only requests the quit from the engine, which the test reads back.
        Assert.True(Engine.QuitRequested);
    }
}
