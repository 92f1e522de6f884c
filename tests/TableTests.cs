/*
 * Plays the VR domino table through the input steps the VR controllers give (grab, release,
 * trigger and menu) and calls GameLogic's private members by reflection. Open seeds Unity's random
 * numbers, starts the scene, applies menu toggles and presses play, so each run deals the same
 * way; Deal then grabs boneyard tiles until play begins. Lay overwrites GameLogic's tile lists and
 * end values to set up an exact position. After that a test either lets frames run or calls a
 * private method such as StartPlaying, CheckGameOver or a CPU move. The logic field is shared by
 * all helpers and must be read again after any scene start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using VRTK;
using Xunit;
using Random = UnityEngine.Random;

// The VR table (GameScene), driven as the host drives it: the in-game menu, grabs, releases, the trigger.
public class TableTests : GameTest
{
    /// <summary>
    /// Set by Open and again by any test that starts or loads the scene, since a new scene has a
    /// new GameLogic.
    /// </summary>
    private GameLogic logic;

    private void Open(params string[] toggles)
    {
        // A fixed seed of 7 makes any use of Unity's random numbers in the scene repeat on each
        // run.
        Random.InitState(7);
        Start("GameScene");
        logic = Find("GameLogicObject").GetComponent<GameLogic>();
        // Toggles are applied before the play click, which starts the match with whatever options
        // are set.
        foreach (string toggle in toggles)
        {
            Run("toggle " + toggle + " on");
        }
        Run("click GameLogicObject OnPlayClicked");
        Frames(3);
    }

    private List<GameObject> Tiles(string list)
    {
        return Get<List<GameObject>>(logic, list);
    }

    private GameObject Tile(string pips)
    {
        return Tiles("tileObjets").First(t => t.name == "Tile_" + pips);
    }

    private static void Until(Func<bool> done, int max = 3000)
    {
        // Runs frames until the condition holds, at most max of them, 3000 by default; the check
        // after the loop turns a timeout into a test failure.
        for (int i = 0; i < max && !done(); i++)
        {
            Engine.Frame();
        }
        Assert.True(done());
    }

    // Grabs boneyard tiles into my rack until the deal is over and play begins.
    private void Deal()
    {
        // Play start takes frames, so the deal waits for the drawing phase first.
        Until(() => logic.status == GameStatus.DRAWING);
        while (logic.status == GameStatus.DRAWING)
        {
            // Each pass grabs the first visible boneyard tile and releases it, then waits until
            // none of my tiles is moving, so the next pass sees the updated lists.
            Run("grab " + Tiles("tiles").First(t => t.activeSelf).name, "release");
            Until(() => !Tiles("myTiles").Any(t => t.GetComponent<TileBehaviour>().isMoving));
        }
        Until(() => logic.status == GameStatus.IDLE || logic.status == GameStatus.PLAYING || logic.status == GameStatus.WAITING_TURN);
        // The deal can end in several states; the last wait holds until it is my turn, the table
        // is idle and no tile is moving.
        Until(() => Get<bool>(logic, "myTurn") && logic.status == GameStatus.IDLE && !Get<bool>(logic, "moveTile"));
    }

    // A table laid by hand: the given tiles in a line around the center, my rack and the CPU's, my turn.
    private void Lay(string[] table, string center, int first, int last, string[] mine, string[] cpu, bool myTurn = true)
    {
        // All four lists are emptied first, so tiles from the earlier deal are not counted; the
        // boneyard stays empty unless a test refills it.
        Tiles("tableTiles").Clear();
        Tiles("myTiles").Clear();
        Tiles("opponentTiles").Clear();
        Tiles("tiles").Clear();
        for (int i = 0; i < table.Length; i++)
        {
            // Table tiles are spaced 0.06 apart along x with the center tile at 0: with 23, 33, 34
            // around 33, they land at -0.06, 0 and 0.06.
            Tile(table[i]).transform.position = new Vector3((i - Array.IndexOf(table, center)) * 0.06f, 0.75f, 0);
            Tiles("tableTiles").Add(Tile(table[i]));
        }
        for (int i = 0; i < mine.Length; i++)
        {
            // My rack starts at x -0.1 in steps of 0.032 at depth -0.45: three tiles land at -0.1,
            // -0.068 and -0.036.
            Tile(mine[i]).transform.position = new Vector3(-0.1f + i * 0.032f, 0.8f, -0.45f);
            Tiles("myTiles").Add(Tile(mine[i]));
        }
        // The CPU's tiles are listed but not moved.
        Tiles("opponentTiles").AddRange(cpu.Select(Tile));
        Set(logic, "centerTile", center == null ? null : Tile(center));
        // These are the open pip values at the two ends; tests pass -1 for both with an empty
        // table.
        Set(logic, "valueFirst", first);
        Set(logic, "valueLast", last);
        Set(logic, "myTurn", myTurn);
        Set(logic, "isFirstRound", false);
        Set(logic, "canMove", true);
        Set(logic, "moveTile", false);
        // Status is set last, after every field: PLAYING on my turn, WAITING_TURN on the CPU's.
        logic.status = myTurn ? GameStatus.PLAYING : GameStatus.WAITING_TURN;
    }

    private string Message => logic.messageText.text;

    /// <summary>
    /// Null when no modalDialog exists, so asserting null checks the dialog is closed.
    /// </summary>
    private string Dialog => Find("modalDialog") != null ? logic.modalText.text : null;

    private static bool Call(object o, string method)
    {
        // Invokes a parameterless private instance method by name and gives true only when it
        // returns the boolean true; a void method's null result reads as false.
        return o.GetType().GetMethod(method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(o, null) is true;
    }

    [Fact]
    public void TheMenusOptionsSetTheMatch()
    {
        // The 3-of-5 option sets a target of 3 counted in rounds, 55 tiles make the double-nine
        // set, and the advanced level is also stored in PlayerPrefs as 1.
        Open("double9Block", "score3of5", "advancedToggle");

        Assert.Equal(GameGlobal.Doubles.Nine, GameGlobal.MaxDouble);
        Assert.Equal(GameGlobal.GameModes.BLOCK, GameGlobal.GameMode);
        Assert.Equal(3, GameGlobal.MaxScore);
        Assert.Equal(GameGlobal.ScoreModes.ROUND, GameGlobal.ScoreMode);
        Assert.Equal(GameGlobal.CPULevels.ADVANCE, GameGlobal.CPULevel);
        Assert.Equal(55, Tiles("tiles").Count);
        Assert.Equal(1, PlayerPrefs.GetInt("CPULevel"));
    }

    [Fact]
    public void TheDealFillsBothRacksAndTheBlockBoneyardLeaves()
    {
        Open();
        Deal();

        // In block play with double-six, two racks of 7 plus any tile already laid make 14; the
        // boneyard list is empty, and of the 28 tile objects the 14 undealt are hidden.
        Assert.Equal(14, Tiles("myTiles").Count + Tiles("opponentTiles").Count + Tiles("tableTiles").Count);
        Assert.Empty(Tiles("tiles"));
        Assert.Equal(14, Tiles("tileObjets").Take(28).Count(t => !t.activeSelf));
    }

    [Fact]
    public void TheDrawBoneyardStaysHiddenAndADoubleNineRackHoldsTen()
    {
        Open("double6Draw");
        Deal();
        // In draw play the 14 undealt tiles stay in the boneyard list but inactive; a double-nine
        // deal gives 10 tiles each, 20 in all.
        Assert.Equal(14, Tiles("tiles").Count);
        Assert.All(Tiles("tiles"), t => Assert.False(t.activeSelf));

        Open("double9Block");
        Deal();
        Assert.Equal(20, Tiles("myTiles").Count + Tiles("opponentTiles").Count + Tiles("tableTiles").Count);
    }

    [Fact]
    public void TheHighestDoubleOpensAndWithNoDoubleIStart()
    {
        Open();
        // The CPU's 55 beats my 33, so it becomes the center, myTurn stays false and the tile is
        // moving to the table.
        Lay(new string[0], null, -1, -1, new[] { "33", "12" }, new[] { "55", "01" }, false);
        Call(logic, "StartPlaying");
        Assert.Equal(Tile("55"), Get<GameObject>(logic, "centerTile"));
        Assert.False(Get<bool>(logic, "myTurn"));
        Assert.Equal(GameStatus.MOVING, logic.status);

        // With my 66 above the CPU's 55, the 66 opens, myTurn is set and the first end reads 6.
        Lay(new string[0], null, -1, -1, new[] { "66", "12" }, new[] { "55", "01" }, false);
        Call(logic, "StartPlaying");
        Assert.Equal(Tile("66"), Get<GameObject>(logic, "centerTile"));
        Assert.True(Get<bool>(logic, "myTurn"));
        Assert.Equal(6, Get<int>(logic, "valueFirst"));

        Lay(new string[0], null, -1, -1, new[] { "23", "12" }, new[] { "45", "01" }, false);
        Call(logic, "StartPlaying");
        Assert.Null(Get<GameObject>(logic, "centerTile"));
        Assert.Equal(GameStatus.PLAYING, logic.status);
        Assert.Equal("Nobody has a double: you start", Message);
    }

    [Fact]
    public void MyTileIsLaidAtTheEndItFitsOrSentBackOrMovedInMyRack()
    {
        Open();
        // The ends read 2 and 4; 24 fits the 4 end, so released at x 0.1 it is laid last and that
        // end then shows 2, the pip left open.
        Lay(new[] { "23", "33", "34" }, "33", 2, 4, new[] { "24", "00", "55" }, new[] { "66" });
        Frames(2);

        Run("grab Tile_24", "release 0.1 0");
        Until(() => !Get<bool>(logic, "moveTile"));
        Assert.Equal(Tile("24"), Tiles("tableTiles").Last());
        Assert.Equal(EndPlayed.LAST, Get<EndPlayed>(logic, "endPlayed"));
        Assert.Equal(2, Get<int>(logic, "valueFirst"));
        Assert.Equal(2, Get<int>(logic, "valueLast"));

        Lay(new[] { "23", "33", "34" }, "33", 2, 4, new[] { "00", "55", "12" }, new[] { "66" });
        Frames(2);
        Vector3 slot = Tile("00").transform.position;
        Run("grab Tile_00", "release 0 0");
        Until(() => !Get<bool>(logic, "moveTile"));
        // 00 fits neither end: the message names both in white, and the tile goes back to its rack
        // slot, the same x to three decimals.
        Assert.Equal("That tile doesn't fit: play on 2 or 4", Message);
        Assert.Equal(Color.white, logic.messageText.color);
        Assert.Equal(slot.x, Tile("00").transform.position.x, 3);
        Assert.Contains(Tile("00"), Tiles("myTiles"));

        // Released in front of the near edge, over the next slot: the two tiles change places.
        Vector3 next = Tile("55").transform.position;
        // The x is written with the invariant culture so the release step gets a dot as decimal
        // sign on any locale; -0.45 is the rack depth Lay uses.
        Run("grab Tile_00", "release " + next.x.ToString(System.Globalization.CultureInfo.InvariantCulture) + " -0.45");
        Assert.Equal(new[] { Tile("55"), Tile("00"), Tile("12") }, Tiles("myTiles"));
    }

    [Fact]
    public void TheBeginnerCpuPlaysItsFirstFittingTileAndTheAdvancedItsBestConnected()
    {
        Open();
        // Both ends are 3; the beginner skips 11 and plays 13, its first fitting tile, at the
        // first end, which then shows 1.
        Lay(new[] { "33" }, "33", 3, 3, new[] { "00" }, new[] { "11", "13", "35", "36", "56" }, false);
        Call(logic, "CPUBeginnerMove");
        Assert.Equal(Tile("13"), Tiles("tableTiles")[0]);
        Assert.Equal(1, Get<int>(logic, "valueFirst"));

        Lay(new[] { "33" }, "33", 3, 3, new[] { "00" }, new[] { "11", "13", "35", "36", "56" }, false);
        // The advanced CPU plays 35 or 36 instead, and its tile is then moving.
        Call(logic, "CPUExpertMove");
        Assert.Contains(Tiles("tableTiles")[0], new[] { Tile("35"), Tile("36") });
        Assert.Equal(GameStatus.MOVING, logic.status);
    }

    [Fact]
    public void InBlockAPlayerWithNoFittingTilePassesAndInDrawDrawsUntilOneFits()
    {
        Open();
        // Neither 00 nor 12 fits the 3s, so block play shows the pass dialog; the trigger closes
        // it, the turn goes to the CPU and its 36 is laid.
        Lay(new[] { "33" }, "33", 3, 3, new[] { "00", "12" }, new[] { "36", "11" });
        Frames(2);
        Assert.Equal("You have no tile to play and pass", Dialog);
        Run("trigger");
        Assert.Null(Dialog);
        Assert.False(Get<bool>(logic, "myTurn"));
        Until(() => Tiles("tableTiles").Count == 2);

        Open("double6Draw");
        Lay(new[] { "33" }, "33", 3, 3, new[] { "00", "12" }, new[] { "11" });
        // The boneyard is refilled by hand; while drawing, my rack can't be grabbed. 44 doesn't
        // fit, so drawing goes on, and 23 fits and ends it with four tiles in my rack.
        Tiles("tiles").AddRange(new[] { "44", "14", "23" }.Select(Tile));
        Frames(2);
        Assert.Equal(GameStatus.DRAWING_MORE, logic.status);
        Assert.False(Tile("00").GetComponent<VRTK_InteractableObject>().isGrabbable);
        Run("grab Tile_44", "release");
        Assert.Equal(GameStatus.DRAWING_MORE, logic.status);
        Run("grab Tile_23", "release");
        Until(() => logic.status == GameStatus.IDLE && Get<bool>(logic, "canMove"));
        Assert.Equal(4, Tiles("myTiles").Count);
        Assert.True(Tile("00").GetComponent<VRTK_InteractableObject>().isGrabbable);

        // With the boneyard empty there is nothing to draw: the player passes.
        Lay(new[] { "33" }, "33", 3, 3, new[] { "00", "12" }, new[] { "36" });
        Frames(2);
        Assert.Equal("You have no tile to play and pass", Dialog);
        Run("trigger");

        // The CPU draws the same way, then plays what it drew.
        Lay(new[] { "33" }, "33", 3, 3, new[] { "00", "12" }, new[] { "11" }, false);
        // Only 36 of the drawn tiles fits a 3 end, so the wait ends once the CPU has laid it.
        Tiles("tiles").AddRange(new[] { "44", "36" }.Select(Tile));
        Until(() => Tiles("tableTiles").Contains(Tile("36")));
    }

    [Fact]
    public void ARoundEndScoresThePipsOrOneRoundAndTheWinnerOpensTheNext()
    {
        Open();
        Lay(new[] { "33" }, "33", 3, 3, new string[0], new[] { "56", "12" });
        Assert.True(Call(logic, "CheckGameOver"));
        Assert.Equal(14, Get<int>(logic, "myScore"));
        Assert.StartsWith("You win the round", Dialog);
        Assert.True(Find("noButton") != null && Find("okButton") == null);

        Run("trigger");
        Assert.Equal(GameStatus.INITIALIZING, logic.status);
        Deal();
        Assert.Empty(Tiles("tableTiles"));
        Assert.Equal("You start the round", Message);
        Assert.Equal(7, Tiles("myTiles").Count);

        Open("score2of3");
        // In 2-of-3 play both players still hold a tile that doesn't fit, so the game is blocked
        // and the CPU gets one round; answering no ends at the menu.
        Lay(new[] { "33" }, "33", 3, 3, new[] { "56" }, new[] { "12" });
        Call(logic, "CheckGameOver");
        Assert.Equal(1, Get<int>(logic, "opponentScore"));
        Assert.Equal("The game is blocked", Message);
        Run("click noButton");
        Frames(2);
        Assert.Equal("MenuScene", Engine.ActiveScene);
    }

    [Fact]
    public void AtTheTargetScoreTheMatchEndsAndItsDialogLeadsToTheMenu()
    {
        Open("score50");
        // From 45 points, winning the round adds the CPU's 5+6 = 11 pips for 56, past the 50
        // target, so the match is won with fireworks and a final-score dialog.
        Set(logic, "myScore", 45);
        Lay(new[] { "33" }, "33", 3, 3, new string[0], new[] { "56" });
        Frames(1);
        Assert.Equal(GameStatus.WIN, logic.status);
        Frames(1);
        Assert.Equal("You win!\r\nFinal score: You: 56  CPU:0", Dialog);
        Assert.True(logic.fireworks.gameObject.activeSelf);
        Run("trigger");
        Frames(2);
        Assert.Equal("MenuScene", Engine.ActiveScene);
    }

    [Fact]
    public void ExitAsksToSaveAndCancelStays()
    {
        Open();
        Deal();
        Run("click GameLogicObject OnExit");
        Assert.Equal("Do you want to save the game?", Dialog);
        Assert.Null(Find("okButton"));
        // Cancel keeps the scene and saves nothing; no leaves for the menu, still without a save.
        Run("click cancelButton", "trigger");
        Assert.Null(Dialog);
        Assert.Equal("GameScene", Engine.ActiveScene);
        Assert.Equal("", PlayerPrefs.GetString("SavedGame"));

        Run("click GameLogicObject OnExit", "click noButton", "frames 2");
        Assert.Equal("MenuScene", Engine.ActiveScene);
        Assert.Equal("", PlayerPrefs.GetString("SavedGame"));
    }

    [Fact]
    public void ASavedGameLoadsBackWithTheSameHandsAndTable()
    {
        Open("double9Block");
        Deal();
        // My rack and the table are kept by name to compare after loading.
        string[] mine = Tiles("myTiles").Select(t => t.name).ToArray();
        string[] table = Tiles("tableTiles").Select(t => t.name).ToArray();
        Run("click GameLogicObject OnExit", "click yesButton", "frames 2");
        Assert.Equal("MenuScene", Engine.ActiveScene);

        Run("click MenuController OnLoadGameClick");
        Frames(2);
        logic = Find("GameLogicObject").GetComponent<GameLogic>();
        Assert.Equal(mine, Tiles("myTiles").Select(t => t.name));
        Assert.Equal(table, Tiles("tableTiles").Select(t => t.name));
        Assert.Equal(GameGlobal.Doubles.Nine, logic.maxDouble);
        Assert.Null(Find("menuObject"));
        Assert.True(Tiles("myTiles")[0].GetComponent<VRTK_InteractableObject>().isGrabbable);
        Assert.Equal(GameStatus.IDLE, logic.status);
        // The tiles out of play are hidden, kept for the next deal.
        List<GameObject> rest = Tiles("tileObjets").Except(Tiles("myTiles")).Except(Tiles("opponentTiles")).Except(Tiles("tableTiles")).ToList();
        // A double-nine set has 55 tiles and 20 were dealt, so 35 lie outside racks and table,
        // each existing and inactive.
        Assert.Equal(55 - 20, rest.Count);
        Assert.All(rest, t => Assert.True(t && !t.activeSelf));
    }

    [Fact]
    public void WithNoSaveTheLoadShowsItsDialog()
    {
        // Load is requested with nothing saved: the dialog opens at start and confirming it
        // returns to the menu.
        GameGlobal.IsLoadGame = true;
        Start("GameScene");
        logic = Find("GameLogicObject").GetComponent<GameLogic>();
        Assert.Equal("There is no saved game", Dialog);
        Run("trigger", "frames 2");
        Assert.Equal("MenuScene", Engine.ActiveScene);
    }

    [Fact]
    public void TheMenuButtonClosesTheMenuOnlyDuringAMatchAndTheMenuHandlersWork()
    {
        Start("GameScene");
        logic = Find("GameLogicObject").GetComponent<GameLogic>();
        // Before a match the menu button leaves the menu open.
        Run("menu");
        Assert.NotNull(Find("menuObject"));

        Open();
        Deal();
        // A controller turned off and on again still answers each press once.
        GameObject left = Find("leftHandPointer");
        left.SetActive(false);
        left.SetActive(true);
        Run("menu");
        Assert.NotNull(Find("menuObject"));
        // While the menu is open my tiles can't be grabbed and the left pointer is enabled; a
        // second press closes it and makes them grabbable again.
        Assert.False(Tiles("myTiles")[0].GetComponent<VRTK_InteractableObject>().isGrabbable);
        Assert.True(Find("leftHandPointer").GetComponent<VRTK_Pointer>().enabled);
        Run("menu");
        Assert.Null(Find("menuObject"));
        Assert.True(Tiles("myTiles")[0].GetComponent<VRTK_InteractableObject>().isGrabbable);

        // Turning sound off is stored in PlayerPrefs as off.
        Run("menu", "toggle soundToggle off", "click GameLogicObject OnSoundClick");
        Assert.Equal("off", PlayerPrefs.GetString("sound"));

        Vector3 top = logic.topCamera.transform.position;
        logic.frontCamera.transform.position = new Vector3(0, 1, -1);
        // Camera change swaps the positions of the front and top cameras.
        Run("click GameLogicObject OnCameraChange");
        Assert.Equal(top, logic.frontCamera.transform.position);
        Assert.Equal(new Vector3(0, 1, -1), logic.topCamera.transform.position);

        Run("click GameLogicObject OnMenuPanel", "click GameLogicObject OnCloseMenu");
        // The panel still shows right after OnCloseMenu and is hidden once 31 frames have run.
        Assert.True(logic.menuPanel.activeSelf);
        Frames(31);
        Assert.False(logic.menuPanel.activeSelf);
    }
}
