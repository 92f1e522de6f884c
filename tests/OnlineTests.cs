/*
 * Drives the menu's online features end to end against GameServer.Instance. Each test registers
 * players directly on the server with Other, or through the menu's own forms with Me, then sends
 * click, type and toggle steps through Run. It checks the standby text, the panels, the active
 * scene and the challenges the server holds. Server state and singletons such as CoinManager,
 * AccountController, FriendManager and ChallengeManager carry over between steps within a test, so
 * the order of registration, login and coin grants decides what the menu sees. The last test calls
 * ChallengeManager directly and listens through its registered callbacks rather than the UI.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Online play from the menu against the game server stand-in: quick match, friends, challenges, a match's calls.
public class OnlineTests : GameTest
{
    /// <summary>
    /// Reads standByText only while standByPanel is found and yields null otherwise, so asserting a
    /// message also asserts that the panel is open.
    /// </summary>
    private static string StandBy => Find("standByPanel") != null ? Find("standByText").GetComponent<Text>().text : null;

    // Another player registered on the server, with coins for the stakes, not logged in here.
    private static string Other(string name, int coins)
    {
        // The e-mail is the lower-cased name at example.com with password pw, the same form Me
        // uses, so a player made here can later log in through the menu's e-mail form, as the
        // challenges test does for Bob.
        GameServer.Player p = GameServer.Instance.RegisterWithEmail(name.ToLower() + "@example.com", "pw", name);
        GameServer.Instance.AddCoins(p.id, coins);
        GameServer.Instance.LogOff(p.id);
        // The server id, not the name, is what the challenge assertions compare against.
        return p.id;
    }

    // Starts the menu and logs in by e-mail as a new player with the given coins.
    private static string Me(string name, int coins)
    {
        Start("MenuScene");
        Run("click MenuController OnOpenRegisterWithEmail", "type emailRegisterInput " + name.ToLower() + "@example.com", "type passwordRegisterInput pw",
            "type registerDisplayNameInput " + name, "click MenuController OnRegister");
        // Coins are added through the client's CoinManager once registration is done; the
        // quick-match test shows this is the balance the menu checks before a match.
        CoinManager.Instance.AddCoins(coins);
        // Returns the player id AccountController holds after registering, which tests compare
        // with a challenge's challengerId.
        return AccountController.Instance.uuId;
    }

    [Fact]
    public void AQuickMatchFindsASearchingPlayerOrAnswersNotFound()
    {
        // Bob starts with no coins, so the first click is refused with the ¢5 minimum, the same
        // stake the match at the end of this test carries.
        Me("Bob", 0);
        Run("click MenuController OnQuickMatchClick");
        Assert.Equal("You need at least ¢5 to play. Buy coins in the store.", StandBy);

        CoinManager.Instance.AddCoins(10);
        Run("click MenuController OnQuickMatchClick");
        Assert.NotNull(Find("quickMatchPanel"));
        // No other player is searching yet, so once 181 frames have run the search panel is gone
        // and the standby text reports no match.
        Frames(181);
        Assert.Null(Find("quickMatchPanel"));
        Assert.Equal("Match not found", StandBy);

        // Closing the search right after starting it cancels it: after the same wait, no not-found
        // message appears.
        Run("click MenuController OnQuickMatchClick", "click MenuController OnQuickMatchClose");
        Frames(181);
        Assert.NotEqual("Match not found", StandBy);

        string ann = Other("Ann", 10);
        // Ann is put into the server's search before Bob clicks again, and Bob goes through the
        // login form again before searching.
        GameServer.Instance.FindMatch(ann);
        Run("click MenuController OnOpenLoginWithEmail", "click MenuController OnLoginWithEmail");
        Run("click MenuController OnQuickMatchClick", "frames 1");
        // One frame after the click the game scene is active as a quick game, with Ann as the
        // challenged player of the current challenge and a stake of 5.
        Assert.Equal("GameScene", Engine.ActiveScene);
        Assert.Equal(GameGlobal.GameTypes.QUICK, GameGlobal.GameType);
        GameServer.Challenge c = GameServer.Instance.GetChallenge(ChallengeManager.instance.CurrentChallengeId);
        Assert.Equal(ann, c.challengedId);
        Assert.Equal(5, c.bid);
    }

    [Fact]
    public void AQuickMatchAsksForALoginFirst()
    {
        Start("MenuScene");
        // With the login panels closed and no one logged in, clicking quick match reopens the
        // login panel instead of starting a search.
        Run("click MenuController OnCloseLogins", "click MenuController OnQuickMatchClick");
        Assert.NotNull(Find("loginPanel"));
        Assert.Null(Find("quickMatchPanel"));
    }

    [Fact]
    public void AFriendIsFoundAddedAndChallengedAndGameSceneOpens()
    {
        // Ann exists on the server before Bob registers, so she can be found by e-mail while Bob's
        // friend list is still empty.
        string ann = Other("Ann", 20);
        string bob = Me("Bob", 20);
        // score100 picks the 100-point game, which the challenge later carries as maxScore; with
        // no friends yet the standby text asks the player to find one.
        Run("click MenuController OnPlayWithFriendsClick", "toggle score100 on", "click MenuController OnPlayClick", "frames 3");
        Assert.Equal("You have no friends yet. Find one to play with.", StandBy);
        // Once 241 frames have run, the message has given way to the find-friend panel.
        Frames(241);
        Assert.NotNull(Find("findFriendPanel"));

        // A search that matches no registered e-mail shows Friend not found in place of a display
        // name.
        Run("type friendEmailInput Nobody", "click MenuController OnFindFriend");
        Assert.Equal("Friend not found", Find("friendDisplayNameText").GetComponent<Text>().text);
        // Adding Ann puts exactly one entry in FriendManager's list, shown by her display name.
        Run("type friendEmailInput ann@example.com", "click MenuController OnFindFriend", "click addFriendButton", "frames 3");
        Assert.Equal("Ann", Find("displayNameText").GetComponent<Text>().text);
        Assert.Single(FriendManager.instance.friends);

        Run("click challengeButton", "frames 1");
        Assert.Equal("GameScene", Engine.ActiveScene);
        // The challenge is listed under Ann as ISSUED, with Bob as challenger, a stake of 10 and
        // maxScore 100.
        GameServer.Challenge c = GameServer.Instance.ListChallenges(ann, "ISSUED").Single();
        Assert.Equal(bob, c.challengerId);
        Assert.Equal(10, c.bid);
        Assert.Equal(100, c.maxScore);
    }

    [Fact]
    public void AStakeAboveABalanceIsRefusedAndClosingTheListEndsTheWaitSilently()
    {
        string ann = Other("Ann", 5);
        Me("Bob", 12);
        // Ann is made Bob's friend directly on the server, so she is in his list without the
        // find-friend steps.
        GameServer.Instance.AddFriend(AccountController.Instance.uuId, ann);
        Run("click MenuController OnPlayWithFriendsClick", "toggle score150 on", "click MenuController OnPlayClick");
        // With Bob's 12 coins the 150-point choice is refused at once, before any challenge is
        // sent.
        Assert.Equal("You don't have enough coins for this stake", StandBy);

        // The 100-point stake of 10 fits Bob's 12 coins but not Ann's 5, so the challenge is
        // cancelled: FriendManager keeps the reason, the standby panel shows it and the menu scene
        // stays active.
        Run("click MenuController OnPlayWithFriendsClick", "toggle score100 on", "click MenuController OnPlayClick", "frames 3");
        Run("click challengeButton", "frames 2");
        Assert.Equal("Not enough coins for the stake", FriendManager.instance.CancelReason);
        Assert.Equal("Not enough coins for the stake", StandBy);
        Assert.Equal("MenuScene", Engine.ActiveScene);

        // score50 is chosen, then the friends list is closed right away; after 200 frames there is
        // no panel, no scene change and no issued challenge for Ann.
        Run("click MenuController OnPlayWithFriendsClick", "toggle score50 on", "click MenuController OnPlayClick", "frames 3");
        Run("click MenuController OnCloseFriendsClick", "frames 200");
        Assert.Null(Find("friendsPanel"));
        Assert.Equal("MenuScene", Engine.ActiveScene);
        Assert.Empty(GameServer.Instance.ListChallenges(ann, "ISSUED"));
    }

    [Fact]
    public void TheChallengesPanelListsInvitesAndRunningGamesAndTheBadgeCountsInvites()
    {
        string ann = Other("Ann", 50);
        string cy = Other("Cy", 50);
        string bob = Other("Bob", 50);
        // The third CreateChallenge argument is the highest double, as the Nine asserted below
        // shows, and the last is the stake, as the coin transfer in the last test shows.
        GameGlobal.BidAmount = 5;
        // Ann's invite to Bob stays issued, while Bob's game against Cy is accepted by Cy, so Bob
        // has one invite and one running game.
        GameServer.Instance.CreateChallenge(ann, bob, 6, 50, 0, 5, out _);
        GameServer.Challenge running = GameServer.Instance.CreateChallenge(bob, cy, 9, 3, 1, 5, out _);
        GameServer.Instance.AcceptChallenge(running.id, cy);

        Start("MenuScene");
        Run("click MenuController OnOpenLoginWithEmail", "type emailLoginInput bob@example.com", "type passwordLoginInput pw", "click MenuController OnLoginWithEmail", "frames 1");
        // The badge counts only Ann's invite, not the running game.
        Assert.Equal("1", Find("notificationCircle").GetComponentInChildren<Text>().text);

        Run("click MenuController OnNotificationsClick", "frames 1");
        Assert.Equal("Ann", Find("challengerName").GetComponent<Text>().text);
        Assert.Equal("Bob VS Cy", Find("challengeLabel").GetComponent<Text>().text);
        Assert.Equal("Your turn", Find("statusLabel").GetComponent<Text>().text);

        // Playing the running game opens the game scene with its double-nine set and Cy as the
        // opponent.
        Run("click playButton", "frames 1");
        Assert.Equal("GameScene", Engine.ActiveScene);
        Assert.Equal(GameGlobal.Doubles.Nine, GameGlobal.MaxDouble);
        Assert.Equal(cy, ChallengeManager.instance.CurrentOpponent.UserId);

        Start("MenuScene");
        // Accepting Ann's invite moves it to RUNNING, giving Bob two running games, and makes Ann
        // the opponent.
        Run("click MenuController OnNotificationsClick", "frames 1", "click acceptButton", "frames 1");
        Assert.Equal("GameScene", Engine.ActiveScene);
        Assert.Equal(2, GameServer.Instance.ListChallenges(bob, "RUNNING").Count);
        Assert.Equal(ann, ChallengeManager.instance.CurrentOpponent.UserId);

        Start("MenuScene");
        // Closing one challenge window and then the whole list leaves neither a window nor a
        // badge, with no invite left after Ann's was accepted.
        Run("click MenuController OnNotificationsClick", "frames 1", "click closeButton", "frames 1", "click MenuController OnNotificationsClick", "click ChallengeManager CloseChallenges", "frames 1");
        Assert.Null(Find("challengeWindow"));
        Assert.Null(Find("notificationCircle"));
    }

    [Fact]
    public void AMatchsServerCallsReportTurnsAndTheWinnerOrAnError()
    {
        string ann = Other("Ann", 50);
        string bob = Me("Bob", 50);
        ChallengeManager manager = ChallengeManager.instance;
        SerializableGameData turnData = null;
        string won = null;
        // The callbacks record what the manager passes on: the latest turn data and the id of a
        // completed challenge.
        manager.RegisterTurnTaken((id, sg) => turnData = sg);
        manager.RegisterComplete((id, sg) => won = id);
        GameServer.Challenge c = GameServer.Instance.CreateChallenge(bob, ann, 6, 50, 0, 10, out _);

        // Withdrawing a challenge that was never accepted sets COMPLETE; a turn on an unknown id
        // sets ERROR without throwing.
        manager.WithdrawChallenge(c.id);
        Assert.Equal(ChallengeStatus.COMPLETE, manager.CurrentStatus);
        manager.NextTurn(new SerializableGameData(), "no such challenge");
        Assert.Equal(ChallengeStatus.ERROR, manager.CurrentStatus);

        c = GameServer.Instance.CreateChallenge(bob, ann, 6, 50, 0, 10, out _);
        GameServer.Instance.AcceptChallenge(c.id, ann);
        // Once Ann has accepted, Bob's turn is taken; a second turn from Bob before Ann moves is
        // an error.
        manager.NextTurn(new SerializableGameData { myScore = 7 }, c.id);
        Assert.Equal(ChallengeStatus.TURNTAKEN, manager.CurrentStatus);
        manager.NextTurn(new SerializableGameData(), c.id);
        Assert.Equal(ChallengeStatus.ERROR, manager.CurrentStatus);
        // Ann's turn, sent to the server as JSON, reaches the turn callback deserialized with
        // myScore 3.
        GameServer.Instance.TakeTurn(c.id, ann, "{\"myScore\":3}");
        Assert.Equal(3, turnData.myScore);

        // Completing with Bob as winner reports the id to the completion callback and moves the
        // stake of 10: Bob goes from 50 to 60 and Ann from 50 to 40. Cancelling the finished
        // challenge afterwards is an error.
        manager.CompleteChallenge(new SerializableGameData(), c.id, bob);
        Assert.Equal(ChallengeStatus.COMPLETE, manager.CurrentStatus);
        Assert.Equal(c.id, won);
        Assert.Equal(60, GameServer.Instance.GetPlayer(bob).coins);
        Assert.Equal(40, GameServer.Instance.GetPlayer(ann).coins);
        manager.CancelChallenge(new SerializableGameData(), c.id, bob);
        Assert.Equal(ChallengeStatus.ERROR, manager.CurrentStatus);

        // A won match is reported once while its dialog stays open, and confirming it leads to the menu.
        c = GameServer.Instance.CreateChallenge(bob, ann, 6, 50, 0, 10, out _);
        GameServer.Instance.AcceptChallenge(c.id, ann);
        Start("GameScene");
        GameLogic logic = Find("GameLogicObject").GetComponent<GameLogic>();
        // GameLogic's private fields are set by reflection so the scene plays Bob's online match
        // of challenge c, on his turn with 60 points, before status WIN is set.
        Set(logic, "isPlayingWithCPU", false);
        Set(logic, "challengeId", c.id);
        Set(logic, "myTurn", true);
        Set(logic, "myScore", 60);
        logic.status = GameStatus.WIN;
        Frames(3);
        Assert.Equal(ChallengeStatus.COMPLETE, manager.CurrentStatus);
        Run("trigger", "frames 2");
        Assert.Equal("MenuScene", Engine.ActiveScene);
    }
}
