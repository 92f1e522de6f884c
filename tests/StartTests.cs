/*
 * Checks what each scene does on a fresh start and that a guest account lasts across a Restart.
 * The menu opens on its login dialog, the game scene's play button starts drawing from a
 * double-six set, and a guest login through AccountController is remembered.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void MenuSceneShowsTheLoginDialogOnAFirstRun()
    {
        Start("MenuScene");

        Assert.True(Find("loginPanel").activeSelf);
        // The panel is also named in Program.Look's output.
        Assert.Contains("loginPanel", Program.Look());
    }

    [Fact]
    public void GameSceneOpensWithItsMenuAndPlaysTheDoubleSixSet()
    {
        Start("GameScene");
        Assert.True(Find("menuObject").activeSelf);

        Run("click GameLogicObject OnPlayClicked");
        Frames(3);

        GameLogic logic = Find("GameLogicObject").GetComponent<GameLogic>();
        Assert.Null(Find("menuObject"));
        Assert.Equal(GameStatus.DRAWING, logic.status);
        // A double-six set has 28 tiles; right after play starts, 27 of their objects are
        // inactive.
        Assert.Equal(28, Get<List<GameObject>>(logic, "tiles").Count);
        Assert.Equal(27, Get<List<GameObject>>(logic, "tileObjets").FindAll(t => !t.activeSelf).Count);
    }

    [Fact]
    public void AGuestLogsInThroughTheServerAndIsRememberedOnTheNextRun()
    {
        UserAccount reply = null;
        AccountController.Instance.LoginAsGuest("Ann", r => reply = r);

        Assert.False(reply.error);
        Assert.Equal(AccountController.UserTypes.Guest, AccountController.Instance.UserType);
        Assert.StartsWith("Guest_", AccountController.Instance.UserId);
        string player = AccountController.Instance.uuId;
        Assert.Equal("Ann", GameServer.Instance.GetPlayer(player).displayName);

        // After a restart the guest type is kept, and logging in again as the same guest returns
        // the same player id.
        Restart();
        Assert.Equal(AccountController.UserTypes.Guest, AccountController.Instance.UserType);
        AccountController.Instance.LoginAsGuest("Ann", r => reply = r);
        Assert.Equal(player, AccountController.Instance.uuId);
    }
}
