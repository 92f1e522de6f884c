/*
 * Runs a two-sided dominoes match in VR, against a CPU opponent or a remote player reached through
 * ChallengeManager. Update drives a status state machine: the tiles are reset and shuffled, dealt
 * by grabbing, the opening tile is chosen, and then turns alternate until CheckGameOver scores a
 * round and either starts another or ends the match. Player moves arrive through the grab
 * callbacks, which set touch flags that the next Update consumes. Animated placements share target
 * fields that MovingTile reads. Dialogs pause play by setting status IDLE with a deferred
 * nextStatus and nextMyTurn, which OnClickOKYes applies.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

using UnityEngine.SceneManagement;
using VRTK;
using TMPro;
using UnityEngine.Events;


/// <summary>
/// Awake reads an AudioSource from this GameObject and records the pose of each pool tile. Most
/// fields below are shared by several states, so what a field means at any moment depends on
/// status.
/// </summary>
public class GameLogic : MonoBehaviour
{
    /// <summary>
    /// bottomLeftPoint supplies four things: the table height read by InitGame, the landing height
    /// of played tiles in MovingTile, the z line that separates rack moves from plays in DropTile,
    /// and the corner of the draw grid in ShowDrawTiles.
    /// </summary>
    [Header("Table")]
    [SerializeField] private Transform bottomLeftPoint;
    [SerializeField] private Transform topRightPoint;
    /// <summary>
    /// InitGame looks up this object's children named tileholder and tileholderFront by name.
    /// </summary>
    [SerializeField] private GameObject tableObject;

    [Header("Tiles")]
    [SerializeField] private List<GameObject> tileObjets;
    [SerializeField] private float tileSpace = 0.01f;

    [Header("Snap Zones")]
    [SerializeField] GameObject placeHolderPrefab;
    /// <summary>
    /// Supplies the y and z of my rack slots. The opposite rack uses the same y at the negated z.
    /// </summary>
    [SerializeField] private Transform tileHolderPosition;

    [Header("Game Settings")]
    public GameGlobal.Doubles maxDouble = GameGlobal.Doubles.Six;
    public GameGlobal.GameModes gameMode = GameGlobal.GameModes.BLOCK;
    public GameGlobal.ScoreModes scoreMode = GameGlobal.ScoreModes.POINT;
    public int gameMaxScore = 100;
    /// <summary>
    /// InitGame decides CPU play from this field: any value below 2 means a CPU opponent.
    /// </summary>
    [Range(1, 4)]
    public int numberOfPlayers = 1;
    private bool isPlayingWithCPU = true;

    /// <summary>
    /// Hand size for the deal. InitGame sets it to one more than the numeric value of maxDouble.
    /// </summary>
    private int tilesPerPerson = 7;
    /// <summary>
    /// The boneyard, holding tiles not yet dealt or drawn. In DRAW mode it keeps the leftover
    /// tiles, hidden, so they can be drawn later. In BLOCK mode CleanBoneyard empties it after the
    /// deal.
    /// </summary>
    private List<GameObject> tiles = new List<GameObject>();
    /// <summary>
    /// My hand in rack order, left to right. ShiftTiles and FindToTile expect the list order to
    /// match the tiles' x positions.
    /// </summary>
    private List<GameObject> myTiles = new List<GameObject>();
    /// <summary>
    /// The other side's hand, whether CPU or remote. Its order matters only in DRAW mode, where a
    /// drawn tile goes to index 0 or to the end.
    /// </summary>
    private List<GameObject> opponentTiles = new List<GameObject>();
    /// <summary>
    /// The played chain in table order. Index 0 is the tile carrying the open end valueFirst, and
    /// the last entry carries valueLast. New tiles are only inserted at 0 or appended.
    /// </summary>
    private List<GameObject> tableTiles = new List<GameObject>();

    /// <summary>
    /// Final pose for the opponent's or CPU's tile animated by MovingTile(false). The own pair
    /// below serves MovingTile(true). Rotations are Euler angles.
    /// </summary>
    private Vector3 tileTargetPosition = Vector3.zero;
    private Vector3 tileTargetRotation = Vector3.zero;
    private Vector3 ownTileTargetPosition = Vector3.zero;
    private Vector3 ownTileTargetRotation = Vector3.zero;

    /// <summary>
    /// Sizes in world units. tileHeight is a tile's long side and tileWidth its short side. Rack
    /// spacing adds tileSep, and table spacing adds tableTileSep. InitGame replaces tableHeight
    /// with bottomLeftPoint's y.
    /// </summary>
    private float dropHeight = 0.004f;
    private float tableHeight = 0.75f;
    private float tileSep = 0.004f;
    private float tableTileSep = 0.004f;
    private float tileHeight = 0.056f;
    private float tileWidth = 0.028f;
    /// <summary>
    /// Horizontal plane that DragTile projects the mouse ray onto. InitGame moves it to y =
    /// tileHeight + 4.
    /// </summary>
    private Plane plane = new Plane(Vector3.up, Vector3.zero);

    /// <summary>
    /// Open pip values at the first and last end of the chain, both -1 until a tile is played.
    /// HasTile and every move compare against both.
    /// </summary>
    private int valueFirst = -1;
    private int valueLast = -1;
    /// <summary>
    /// Where a tile goes back to when its drop is not a valid play. MovingTile compares a target's
    /// x and z with this to tell a return from a placement.
    /// </summary>
    private Vector3 originPosition = Vector3.zero;

    /// <summary>
    /// Name of the last tile that finished moving. GetGameData sends it so the receiver can replay
    /// that move; an empty name means there is no move to replay.
    /// </summary>
    private string lastMovedTileName = "";

    /// <summary>
    /// In the first round the highest double opens through START_PLAYING. Later rounds are opened
    /// by the previous round's winner.
    /// </summary>
    private bool isFirstRound = true;
    /// <summary>
    /// Overwritten from the PlayerPrefs key sound in InitGame; OnSoundClick writes that key.
    /// </summary>
    private bool isSoundOn = true;

    [Header("Controllers")]
    [SerializeField] GameObject leftHand;
    [SerializeField] GameObject rightHand;
    [SerializeField] VRTK_Pointer leftHandPointer;
    [SerializeField] VRTK_Pointer rightHandPointer;

    [SerializeField] private GameObject pcAvatar;
    [SerializeField] private GameObject tileHolder;

    [Header("Menu")]
    [SerializeField] GameObject menuObject;
    public Toggle double6Draw;
    public Toggle double6Block;
    public Toggle double9Block;
    public Toggle score50;
    public Toggle score100;
    public Toggle score150;
    public Toggle score2of3;
    public Toggle score3of5;
    public Toggle score4of7;
    public Toggle beginnerToggle;
    public Toggle advancedToggle;

    [Header("UI")]

    public Text myDisplayName;

    public Text opponentDisplayName;
    public Text myScoreText;
    public Text opponentScoreText;

    public GameObject modalDialog;
    public TMP_Text modalText;

    [Header("Audio")]
    public AudioClip shuffleClip;

    public AudioClip tileClip;
    public AudioClip passClip;
    public AudioClip drawClip;

    [Header("General")]
    public ParticleSystem fireworks;

    public GameObject tileHighlight;

    /// <summary>
    /// Offset tables for GetTargetTransform. A new tile's list index minus the center tile's index
    /// is looked up in these arrays to pick how position and rotation step from the neighbouring
    /// tile. An offset found in none of them steps toward positive x.
    /// </summary>
    private int[] upDir = new int[] { -1, -2, -3, -4, -18, -19, -20, -21, -22, -23, -24, -38, -39, -40, 8, 9, 10, 11, 12, 13, 14, 28, 29, 30, 31, 32, 33, 34 };
    private int[] firstUpDir = new int[] { -17, -37, 7, 27 };
    private int[] firstDownDir = new int[] { -7, -27, 17, 37 };
    private int[] cornerDir1 = new int[] { -5, -15, -25, -35, 5, 15, 25, 35 };
    private int[] cornerDir2 = new int[] { -6, -16, -26, -36, 6, 16, 26, 36 };

    /// <summary>
    /// Current state of the Update state machine.
    /// </summary>
    public GameStatus status;

    private int scramblingStartLocationX;
    private int scramblingStartLocationY;
    /// <summary>
    /// True while it is this player's turn. MovingTile, Playing and the dialogs all hand the turn
    /// over by changing it.
    /// </summary>
    private bool myTurn = false;

    private float xTileHolder;
    private float zTileHolder;
    private float yTileHolder;
    /// <summary>
    /// Tile animated by MovingTile(false), which is a move by the opponent or the CPU.
    /// </summary>
    private GameObject movingTile;
    /// <summary>
    /// First tile played in a round. While it is null the table counts as empty: HasTile treats
    /// every tile as playable, and the CPU moves treat their turn as an opening.
    /// </summary>
    private GameObject centerTile = null;
    private int bidCoins = 0;

    [Space]
    public Text messageText;

    public Button yesButton;
    public Button noButton;
    public Button okButton;
    public Button cancelButton;
    public Button shareButton;

    public RawImage myAvatar;
    public RawImage opponentAvatar;
    public Image myAvatarBorder;
    public Image opponentAvatarBorder;

    public Text maxScoreText;
    public Text bidCoinsText;

    public Toggle cameraButton;
    public Camera topCamera;
    public Camera frontCamera;
    public GameObject menuPanel;
    public Toggle soundToggle;
    public GameObject notificationCircle;
    public GameObject progressBar;

    string challengeId = "";

    private bool isDragging = false;

    /// <summary>
    /// My tile animated by MovingTile(true). DropTile and StartPlaying set it.
    /// </summary>
    private GameObject selectedTile = null;
    /// <summary>
    /// canMove lets Update pass a release to DropTile. moveTile runs my tile's animation instead.
    /// tilePlayed marks that the animation ends my turn rather than returning the tile.
    /// </summary>
    private bool canMove = false;
    private bool moveTile = false;
    private bool tilePlayed = false;
    /// <summary>
    /// Match totals. CheckGameOver adds to them and compares them with gameMaxScore.
    /// </summary>
    private int myScore = 0;
    private int opponentScore = 0;
    /// <summary>
    /// Set by CheckGameOver to record who won the round, and read by CleanBoneyard to pick who
    /// opens the next one. A tie leaves it as it was.
    /// </summary>
    private bool playerStart = false;
    private bool isTie = false;

    private string winner;
    private string finalScore;

    /// <summary>
    /// True once the remote side has begun the next round. StartRound then deals at once instead of
    /// waiting.
    /// </summary>
    bool isStartRoundReceived;

    /// <summary>
    /// Status and turn applied by OnClickOKYes when the open dialog is acknowledged.
    /// </summary>
    private GameStatus nextStatus;
    /// <summary>
    /// When this is WAITING_ACCEPT, FinishMatch withdraws the challenge instead of completing it.
    /// OnExit resets it to IDLE before asking anything.
    /// </summary>
    private GameStatus previousStatus;

    private bool nextMyTurn = false;

    private bool isModal = false;

    private float tileW = 0.034f;

    private bool canTurnAround = false;

    /// <summary>
    /// End of the chain the last tile went to. It is sent with the game data so the receiver can
    /// replay the move at the same end.
    /// </summary>
    private EndPlayed endPlayed;

    /// <summary>
    /// Starting pose of each pool tile, recorded in Awake by index. InitTiles uses it to put the
    /// tiles back for each deal.
    /// </summary>
    List<Vector3> initialTilesPos = new List<Vector3>();
    List<Quaternion> initialTilesRot = new List<Quaternion>();

    /// <summary>
    /// Number of tiles in the current set, chosen in InitTiles from maxDouble. ShuffleTiles loops
    /// over this many.
    /// </summary>
    private int maxTileCount = DOUBLE_SIX_TILES_COUNT;
    /// <summary>
    /// Slot markers, one per deal slot on each rack. A dealt tile destroys the marker at its slot
    /// index, and each list is cleared once its hand is full.
    /// </summary>
    private List<GameObject> myPlaceholders = new List<GameObject>();
    private List<GameObject> frontPlaceholders = new List<GameObject>();

    /// <summary>
    /// Marks that the last update followed a draw phase. When the opponent's tile lands, MovingTile
    /// then goes to WAITING_TURN instead of giving me the turn.
    /// </summary>
    private bool afterDrawing = false;
    private GameGlobal.CPULevels cpuLevel;

    /// <summary>
    /// Rack index of the tile being played or moved, taken before the tile leaves myTiles.
    /// MovingTile uses it to close the gap in the rack.
    /// </summary>
    private int selectedIndex;

    private AudioSource soundSource;

    /// <summary>
    /// These are the tile counts of a full double-six set and a full double-nine set. n + 1 pip
    /// values give (n + 1)(n + 2) / 2 tiles: 7 × 8 / 2 = 28 and 10 × 11 / 2 = 55.
    /// </summary>
    private const short DOUBLE_SIX_TILES_COUNT = 28;
    private const short DOUBLE_NINE_TILES_COUNT = 55;
    private const short TILES_PER_ROW = 23;

    /// <summary>
    /// Set by FinishMatch. The CLOSE state then waits for ChallengeManager to report COMPLETE or
    /// ERROR before leaving.
    /// </summary>
    private bool completeSent;
    /// <summary>
    /// The WIN state runs on every frame until its dialog is acknowledged. This flag keeps it from
    /// calling FinishMatch more than once.
    /// </summary>
    private bool gameOver;
    private GameStatus previousServerStatus;

    #region UI-Handlers

    /// <summary>
    /// Handler for the menu's play button. The order matters: SetOptions writes the chosen settings
    /// into GameGlobal before InitGame, inside StartGame, reads them, and isPlayingWithCPU only
    /// holds its value for this game once StartGame has run.
    /// </summary>
    public void OnPlayClicked()
    {
        menuObject.SetActive(false);
        SetOptions();
        StartGame();
        if (isPlayingWithCPU)
        {
            pcAvatar.SetActive(true);
        }
        SwitchHandsWithPointers(false);
    }

    /// <summary>
    /// Passing true shows the laser pointers for menu use and hides the hand models and their touch
    /// collider containers, so tiles can't be touched behind the menu. Passing false brings the
    /// hands back for grabbing tiles and turns the pointers off.
    /// </summary>
    private void SwitchHandsWithPointers(bool switchToPointers)
    {
        if (switchToPointers)
        {
            Debug.Log("Disable hands");
            leftHand.SetActive(false);
            rightHand.SetActive(false);
            leftHandPointer.GetComponent<VRTK_InteractTouch>().customColliderContainer.SetActive(false);

            rightHandPointer.GetComponent<VRTK_InteractTouch>().customColliderContainer.SetActive(false);
            leftHandPointer.enabled = true;
            rightHandPointer.enabled = true;
            return;
        }

        Debug.Log("Enable hands");
        leftHand.SetActive(true);
        rightHand.SetActive(true);
        leftHandPointer.enabled = false;
        rightHandPointer.enabled = false;
        leftHandPointer.GetComponent<VRTK_InteractTouch>().customColliderContainer.SetActive(true);

        rightHandPointer.GetComponent<VRTK_InteractTouch>().customColliderContainer.SetActive(true);
    }

    private void SetOptions()
    {
        // Double-six draw is the only DRAW option. Every other choice is BLOCK, with double-six or
        // double-nine.
        if (double6Draw.isOn)
        {
            GameGlobal.MaxDouble = GameGlobal.Doubles.Six;
            GameGlobal.GameMode = GameGlobal.GameModes.DRAW;
        }
        else
        {
            GameGlobal.GameMode = GameGlobal.GameModes.BLOCK;
            if (double6Block.isOn)
            {
                GameGlobal.MaxDouble = GameGlobal.Doubles.Six;
            }
            else
            {
                GameGlobal.MaxDouble = GameGlobal.Doubles.Nine;
            }
        }

        if (beginnerToggle.isOn)
        {
            GameGlobal.CPULevel = GameGlobal.CPULevels.BEGINNER;
        }
        else
        {
            GameGlobal.CPULevel = GameGlobal.CPULevels.ADVANCE;
        }

        GameGlobal.IsLoadGame = false;
        // Derived from GameGlobal.NumberOfPlayers, which this method does not set.
        GameGlobal.IsPlayingWithTeams = GameGlobal.NumberOfPlayers == 4;

        // The first score toggle that is on decides the value, and if none of the first five is on
        // the value is 4. Values below 50 count won rounds, which is why the next line picks ROUND
        // mode. For example, 3 of 5 gives MaxScore 3, so the first side to win three rounds takes
        // the match.
        GameGlobal.MaxScore = score50.isOn ? 50 : (score100.isOn ? 100 :
            (score150.isOn ? 150 :
            (score2of3.isOn ? 2 : (score3of5.isOn ? 3 : 4))));

        GameGlobal.ScoreMode = GameGlobal.MaxScore < 50 ? GameGlobal.ScoreModes.ROUND : GameGlobal.ScoreModes.POINT;

        SaveGameGlobalPrefs();

        GameGlobal.IsInvitation = false;
    }

    private void SaveGameGlobalPrefs()
    {
        // These keys store small integers: DRAW is 0 and BLOCK is 1; BEGINNER is 0 and ADVANCE is
        // 1; ROUND is 0 and POINT is 1. A reader of these prefs must use the same mapping.
        PlayerPrefs.SetInt("MaxDouble", (int)GameGlobal.MaxDouble);
        PlayerPrefs.SetInt("MaxScore", GameGlobal.MaxScore);
        PlayerPrefs.SetInt("NumberOfPlayers", GameGlobal.NumberOfPlayers);
        PlayerPrefs.SetInt("CPULevel", GameGlobal.CPULevel == GameGlobal.CPULevels.BEGINNER ? 0 : 1);
        PlayerPrefs.SetInt("GameMode", GameGlobal.GameMode == GameGlobal.GameModes.DRAW ? 0 : 1);
        PlayerPrefs.SetInt("ScoreMode", GameGlobal.ScoreMode == GameGlobal.ScoreModes.ROUND ? 0 : 1);
    }

    /// <summary>
    /// Closes the menu only while a game is running; otherwise it opens the menu if the menu is
    /// hidden. Closing brings the hands back and makes my hand and every active boneyard tile
    /// grabbable. Opening does the reverse, so nothing can be grabbed behind the menu. It returns
    /// false and changes nothing when the menu is open and no game is running.
    /// </summary>
    public bool ToggleMenu()
    {
        if (menuObject.activeSelf && isPlaying)
        {
            menuObject.SetActive(false);

            if (isPlayingWithCPU)
            {
                pcAvatar.SetActive(true);
            }
            SwitchHandsWithPointers(false);

            foreach (GameObject t in myTiles)
            {
                t.GetComponent<VRTK_InteractableObject>().isGrabbable = true;
            }
            foreach(GameObject tile in tiles)
            {
                if (tile.activeSelf)
                {
                    tile.GetComponent<VRTK_InteractableObject>().isGrabbable = true;
                }
            }
            return true;
        }
        else if (!menuObject.activeSelf)
        {
            menuObject.SetActive(true);
            if (isPlayingWithCPU)
            {
                pcAvatar.SetActive(false);
            }
            SwitchHandsWithPointers(true);

            foreach (GameObject t in myTiles)
            {
                t.GetComponent<VRTK_InteractableObject>().isGrabbable = false;

            }
            foreach(GameObject tile in tiles)
            {
                if (tile.activeSelf)
                {
                    tile.GetComponent<VRTK_InteractableObject>().isGrabbable = false;
                }
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Grab callback. The next Update reads the touch flags and clears them at its end, so each
    /// grab is seen for one frame. originPosition keeps where the tile was picked up, which is
    /// where a drop that is not a play sends it back.
    /// </summary>
    public void StartGrabbing(GameObject tile)
    {
        isTouchUp = false;
        isTouchDown = true;
        targetTile = tile;
        originPosition = tile.transform.position;

        tile.GetComponent<TileBehaviour>().SetOrigin();
    }
    /// <summary>
    /// Release callback. isTouchUp makes DrawingTiles take the tile during a drawing state, or
    /// makes Update call DropTile when canMove is set.
    /// </summary>
    public void EndGrabbing(GameObject tile)
    {
        isTouchUp = true;
        isTouchDown = false;

        targetTile = tile;

        Debug.Log("end grabbing");
    }

    /// <summary>
    /// isPlaying is what allows ToggleMenu to close the menu. targetTile is the tile last reported
    /// by a grab callback. triggerAction is the open dialog's default answer: ShowDialogBox sets
    /// it, and answering the dialog clears it.
    /// </summary>
    bool isPlaying;
    bool isTouchDown;
    bool isTouchUp;
    GameObject targetTile;
    UnityAction triggerAction;

    /// <summary>
    /// The controller trigger answers the open dialog with its default action. The null-conditional
    /// call does nothing when no action is set.
    /// </summary>
    public void TriggerPressed()
    {
        triggerAction?.Invoke();
    }
    
    #endregion

    /// <summary>
    /// Records each pool tile's starting pose so InitTiles can restore the tiles every round, then
    /// opens the menu with pointers. Sound stays off until InitGame reads the stored setting.
    /// </summary>
    private void Awake()
    {
        soundSource = GetComponent<AudioSource>();
        foreach (GameObject tileObj in tileObjets)
        {
            initialTilesPos.Add(tileObj.transform.position);
            initialTilesRot.Add(tileObj.transform.rotation);
        }
        status = GameStatus.IDLE;
        isSoundOn = false;

        ToggleMenu();
    }

    /// <summary>
    /// MenuScene's "load game" opens this scene with IsLoadGame set, and the saved game resumes.
    /// </summary>
    private void Start()
    {
        if (GameGlobal.IsLoadGame)
        {
            InitGame();
            LoadGame();
        }
    }

    /// <summary>
    /// Advances the state machine one step per frame. INITIALIZING and SHUFFLING each finish in one
    /// frame. DRAWING, the CPU drawing states, CLEANING_BONEYARD, MOVING, PLAYING and WAITING_TURN
    /// can last many frames, re-entered until their handler changes status. IDLE does nothing and
    /// waits for input, a coroutine or a dialog.
    /// </summary>
    private void Update()
    {
        switch (status)
        {
            case GameStatus.INITIALIZING:
                // Clearing this makes the following round wait again for the remote side's start.
                isStartRoundReceived = false;
                status = GameStatus.SHUFFLING;
                break;
            case GameStatus.SHUFFLING:
                ShuffleTiles();
                status = GameStatus.DRAWING;
                break;
            case GameStatus.DRAWING:
            case GameStatus.DRAWING_MORE:
                DrawingTiles();
                break;
            case GameStatus.DRAWING_SENT:
                // Against the CPU the deal goes on with the CPU's draw. Online, Update leaves this
                // state unchanged.
                if (isPlayingWithCPU)
                {
                    status = GameStatus.DRAWING_CPU;
                }
                break;
            case GameStatus.DRAWING_CPU:
            case GameStatus.DRAWING_MORE_CPU:
                CPUDrawTile();
                break;
            case GameStatus.CLEANING_BONEYARD:
                CleanBoneyard();
                break;
            case GameStatus.START_PLAYING:
                StartPlaying();
                break;
            case GameStatus.START_ROUND:
                StartRound();
                break;
            case GameStatus.MOVING:
                MovingTile(false);
                break;
            case GameStatus.PLAYING:
                // CheckGameOver runs first on every frame, so a finished or blocked round is
                // scored before anyone takes a turn.
                if (!CheckGameOver())
                {
                    Playing();
                }

                break;
            case GameStatus.WAITING_TURN:
                if (!CheckGameOver())
                {
                    if (isPlayingWithCPU)
                    {
                        CPUPlaying();
                    }
                    else
                    {
                        NextTurn();
                    }
                }
                break;
            case GameStatus.WIN:
                nextMyTurn = false;
                nextStatus = GameStatus.CLOSE;
                bool win = false;
                if (myScore > opponentScore)
                {
                    if (!isPlayingWithCPU)
                    {
                        win = true;
                    }

                    fireworks.gameObject.SetActive(true);
                }
                if (!isPlayingWithCPU && !gameOver)
                {
                    FinishMatch(win);
                }
                if (win)
                {
                    ShowDialogBoxWin(winner + "\r\n" + finalScore, OnClickOKYes);
                }
                else
                {
                    ShowDialogBoxWithString(winner + "\r\n" + finalScore, OnClickOKYes);
                }
               
                break;
            // An online match reports a loss before closing. A CPU match goes straight to CLOSE.
            case GameStatus.CANCEL:
                if (!isPlayingWithCPU)
                {
                    FinishMatch(false);
                }
                status = GameStatus.CLOSE;
                break;
            // After FinishMatch has run, leaving waits on ChallengeManager. COMPLETE loads the
            // menu scene, and ERROR shows a notice and idles. Any other status is checked again on
            // the next frame.
            case GameStatus.CLOSE:
                if (completeSent)
                {
                    if (ChallengeManager.instance.CurrentStatus == ChallengeStatus.COMPLETE)
                    {
                        status = GameStatus.IDLE;
                        SceneManager.LoadScene("MenuScene");
                    }
                    else if (ChallengeManager.instance.CurrentStatus == ChallengeStatus.ERROR)
                    {

                        ShowDialogBox("Error Canceling, please try again later...", delegate
                        {
                            modalDialog.SetActive(false);
                            isModal = false;

                        });
                        status = GameStatus.IDLE;
                    }
                }
                else
                {
                    status = GameStatus.IDLE;
                    SceneManager.LoadScene("MenuScene");
                }
                break;
        }

        // Input and my tile's animation run after the state step. A release while canMove is set
        // goes to DropTile; otherwise moveTile animates my played tile. The touch flags are
        // cleared at the end, so a grab event is handled for at most one frame.
        if (canMove)
        {
            if (isTouchUp)
            {
                DropTile();
            }
        }
        else if (moveTile)
        {
            MovingTile(true);
        }

        isTouchUp = false;
        isTouchDown = false;

    }

    /// <summary>
    /// Starts a fresh match. Scores are cleared, settings read, the pool reset and placeholders
    /// made. INITIALIZING then shuffles and starts the deal over the next frames.
    /// </summary>
    private void StartGame()
    {
        myScore = 0;
        myScoreText.text = "";
        opponentScore = 0;
        opponentScoreText.text = "";
        InitGame();
        InitTiles();
        InitPlaceholders();
        isPlaying = true;
        status = GameStatus.INITIALIZING;
    }
    /// <summary>
    /// Copies settings from GameGlobal and PlayerPrefs and derives layout values from the scene. A
    /// MaxScore or MaxDouble of zero in GameGlobal keeps the inspector value.
    /// </summary>
    private void InitGame()
    {
        fireworks.gameObject.SetActive(false);
        tileHighlight.SetActive(false);
        isSoundOn = PlayerPrefs.GetString("sound", "on") == "on";
        soundToggle.isOn = isSoundOn;

        gameMode = GameGlobal.GameMode;
        cpuLevel = GameGlobal.CPULevel;

        if (GameGlobal.MaxScore != 0)
        {
            gameMaxScore = GameGlobal.MaxScore;
        }

        if (GameGlobal.MaxDouble != 0)
        {
            maxDouble = GameGlobal.MaxDouble;
        }

        scoreMode = GameGlobal.ScoreMode;
        isPlayingWithCPU = GameGlobal.NumberOfPlayers < 2;

        tableHeight = bottomLeftPoint.position.y;
        isFirstRound = true;

        // isPlayingWithCPU is assigned twice in this method. The value that stays comes from the
        // numberOfPlayers field, because it is assigned last.
        isPlayingWithCPU = numberOfPlayers < 2;

        // If maxDouble's numeric value is 6, each hand gets 7 tiles.
        tilesPerPerson = ((int)maxDouble) + 1;

        Transform tileholderT = tableObject.transform.Find("tileholder");
        xTileHolder = tileholderT.position.x;
        yTileHolder = tileHolderPosition.position.y;
        zTileHolder = tileHolderPosition.position.z;

        // In DRAW mode, drawn tiles can grow a hand past the dealt count, since DrawingTiles and
        // CPUDrawTile add them at either end. Here both holders are stretched to x scale 24.
        if (gameMode == GameGlobal.GameModes.DRAW)
        {
            Transform tileholderFront = tableObject.transform.Find("tileholderFront");
            tileholderT.localScale = new Vector3(24, tileholderT.localScale.y, tileholderT.localScale.z);
            tileholderFront.localScale = tileholderT.localScale;
        }

        // Left rack slot, half the row's span left of x = 0. This replaces the value read from the
        // tileholder above. With 7 tiles, (0.028 + 0.004) × 7 / 2 = 0.112, so slot i sits at
        // -0.112 + 0.032 i, running from -0.112 to 0.08.
        xTileHolder = -(tileWidth + tileSep) * tilesPerPerson / 2;
        plane.SetNormalAndPosition(Vector3.up, new Vector3(0, tileHeight + 4, 0));
    }

    /// <summary>
    /// Creates one marker per deal slot on each rack. Mine sit at zTileHolder tilted 16°, and the
    /// opposite rack's are mirrored at -zTileHolder and -16°. Both use the same x spacing as dealt
    /// tiles, so DrawingTiles and CPUDrawTile can destroy the marker at the slot they fill.
    /// </summary>
    private void InitPlaceholders()
    {
        tileHighlight.transform.position = Vector3.zero;
        tileHighlight.SetActive(false);

        for (int i = 0; i < tilesPerPerson; i++)
        {
            GameObject placeHolderObject = Instantiate(placeHolderPrefab);
            placeHolderObject.transform.position = new Vector3(xTileHolder + i * (tileWidth + tileSep), yTileHolder, zTileHolder);
            placeHolderObject.transform.rotation = Quaternion.Euler(16.0f, 0, 0);
            myPlaceholders.Add(placeHolderObject);

            GameObject placeHolderFrontObject = Instantiate(placeHolderPrefab);
            placeHolderFrontObject.transform.position = new Vector3(xTileHolder + i * (tileWidth + tileSep), yTileHolder, -zTileHolder);
            placeHolderFrontObject.transform.rotation = Quaternion.Euler(-16.0f, 0, 0);
            frontPlaceholders.Add(placeHolderFrontObject);
        }
    }

    /// <summary>
    /// Resets the pool for a new deal. All four lists are emptied, and interaction and colliders
    /// are turned back on for every pool tile. Tiles beyond the current set are hidden, and the
    /// rest return to their recorded poses and rejoin the boneyard with freshly parsed side values.
    /// </summary>
    private void InitTiles()
    {
        tiles.Clear();
        opponentTiles.Clear();
        myTiles.Clear();
        tableTiles.Clear();

        // Any maxDouble other than Six is treated as the double-nine set.
        maxTileCount = maxDouble == GameGlobal.Doubles.Six ? DOUBLE_SIX_TILES_COUNT : DOUBLE_NINE_TILES_COUNT;

        for (int i = 0; i < tileObjets.Count; i++)
        {
            GameObject tileObj = tileObjets[i];

            tileObj.GetComponent<VRTK_InteractableObject>().isGrabbable = true;
            tileObj.GetComponent<VRTK_InteractableObject>().enabled = true;
            tileObj.GetComponent<BoxCollider>().enabled = true;
            tileObj.GetComponent<Rigidbody>().isKinematic = true;
            if (i >= maxTileCount)
            {
                tileObj.SetActive(false);
                continue;
            }

            tileObj.SetActive(true);

            tileObj.transform.position = initialTilesPos[i];
            tileObj.transform.rotation = initialTilesRot[i];

            TileBehaviour tb = tileObj.GetComponent<TileBehaviour>();
            // For a name whose characters from index 5 are '2' then '9', the sides are 2 and 9.
            tb.SideValue1 = Int16.Parse(tileObj.name.Substring(5, 1));
            tb.SideValue2 = Int16.Parse(tileObj.name.Substring(6));
            tiles.Add(tileObj);
        }
    }

    /// <summary>
    /// Randomizes in two passes. The first reorders the list by moving a random entry to the end
    /// maxTileCount times. The second changes the layout by swapping each tile's pose with that of
    /// a random tile. Random.Range with ints excludes its upper bound, so indexes stay within 0 to
    /// maxTileCount - 1, which assumes tiles has exactly maxTileCount entries, as InitTiles leaves
    /// it.
    /// </summary>
    private void ShuffleTiles()
    {
        for (int i = 0; i < maxTileCount; i++)
        {
            int pos = UnityEngine.Random.Range(0, maxTileCount);
            GameObject tempObj = tiles[pos];
            tiles.RemoveAt(pos);
            tiles.Add(tempObj);
        }

        for (int i = 0; i < maxTileCount; i++)
        {
            int pos1 = UnityEngine.Random.Range(0, maxTileCount);
            GameObject t1 = tiles[pos1];
            Vector3 t1Pos = t1.transform.position;
            Quaternion t1Rot = t1.transform.rotation;

            GameObject t2 = tiles[i];

            t1.transform.position = t2.transform.position;
            t1.transform.rotation = t2.transform.rotation;

            t2.transform.position = t1Pos;
            t2.transform.rotation = t1Rot;
        }

        if (isSoundOn)
        {
            soundSource.PlayOneShot(shuffleClip);
        }
    }

    private void StartPlaying()
    {
        Debug.Log("***StartPlaying");
        int doubleValue = -1;
        GameObject doubleTile = null;

        endPlayed = EndPlayed.CENTER;
        doubleTile = GetHigherDouble(opponentTiles, ref doubleValue);

        GameObject myTile = GetHigherDouble(myTiles, ref doubleValue);

        if (myTile != null)
        {
            doubleTile = myTile;
            myTurn = true;
        }

        if (doubleTile != null)
        {

            // The center of the table at the tile's resting height. A -90° turn about x lays the
            // tile flat, and a z of 0 leaves a double lying across the chain.
            tileTargetPosition = new Vector3(0, tileHeight + tableHeight, 0);
            tileTargetRotation = new Vector3(-90, 0, 0);

            // originPosition lies 0.4 inside my rack's z. MovingTile snaps a tile back there only
            // when the target matches it in x and z, which the center target never does.
            originPosition = new Vector3(doubleTile.transform.position.x, tileHeight + tableHeight, zTileHolder - 0.4f);

            doubleTile.transform.rotation = Quaternion.Euler(0, 180, 0);

            doubleTile.transform.position = new Vector3(doubleTile.transform.position.x, doubleTile.transform.position.y + 0.2f, doubleTile.transform.position.z);

            centerTile = doubleTile;

            doubleTile.GetComponent<Rigidbody>().isKinematic = true;
            doubleTile.GetComponent<Collider>().enabled = false;

            // My double animates through the own path (moveTile, MovingTile(true)) with tilePlayed
            // set, so my turn passes when it lands. The opponent's double runs through MOVING, and
            // when it lands MovingTile gives me the turn if myTurn is false.
            if (myTurn)
            {
                ownTileTargetPosition = tileTargetPosition;
                ownTileTargetRotation = tileTargetRotation;
                selectedIndex = myTiles.IndexOf(doubleTile);
                myTiles.Remove(doubleTile);
                selectedTile = doubleTile;
                ShowMessage("opponent starts double", doubleValue.ToString());
                tableTiles.Add(doubleTile);
                valueFirst = valueLast = doubleValue;
                status = GameStatus.IDLE;

                moveTile = true;
                tilePlayed = true;
                canMove = false;
            }
            else
            {
                moveTile = false;
                opponentTiles.Remove(doubleTile);
                movingTile = doubleTile;
                ShowMessage("opponent starts double", doubleValue.ToString());
                tableTiles.Add(doubleTile);
                valueFirst = valueLast = doubleValue;
                status = GameStatus.MOVING;
            }

            doubleTile = null;

            return;

        }
        else
        {
            myTurn = true;
            ShowMessage("nobody doubles");
            canMove = true;
            status = GameStatus.PLAYING;
        }


    }

    /// <summary>
    /// Clears all round and match state, rereads settings and rebuilds the position from the game
    /// data held by ChallengeManager. Without that data only a log line is written and the lists
    /// stay empty.
    /// </summary>
    private void PlayStartContinue()
    {
        tiles.Clear();
        myTiles.Clear();
        opponentTiles.Clear();
        tableTiles.Clear();
        movingTile = null;
        tileTargetPosition = Vector3.zero;
        tileTargetRotation = Vector3.zero;
        ownTileTargetPosition = Vector3.zero;
        ownTileTargetRotation = Vector3.zero;
        centerTile = null;
        isDragging = false;
        selectedTile = null;
        valueFirst = -1;
        valueLast = -1;
        originPosition = Vector3.zero;
        lastMovedTileName = "";
        canMove = false;
        moveTile = false;
        tilePlayed = false;
        myScore = 0;
        opponentScore = 0;
        playerStart = false;
        isTie = false;
        winner = "";
        finalScore = "";

        isStartRoundReceived = false;
        nextStatus = GameStatus.IDLE;
        nextMyTurn = false;
        isModal = false;
        canTurnAround = false;
        endPlayed = EndPlayed.NONE;
        afterDrawing = false;

        InitGame();


        if (ChallengeManager.instance.gameData != null)
        {
            SetInitialGameData(ChallengeManager.instance.gameData);
        }
        else
        {
            Debug.Log("Error: No Game Data");
        }


    }

    /// <summary>
    /// Rebuilds a position from received data. Tiles are found by name with GameObject.Find, which
    /// only returns active objects, and any name not found is skipped. The sender mirrors its own
    /// view in GetGameData, so sg.myTiles are this player's tiles and sg.opponentTiles the
    /// sender's.
    /// </summary>
    private void SetInitialGameData(SerializableGameData sg)
    {
        myTurn = true;

        // A non-empty boneyard means the deal is unfinished. An empty one sets afterDrawing, and
        // further down it destroys whatever local boneyard tiles are left.
        if (sg.boneyardTiles.Count != 0)
        {
            foreach (SerializableTile t in sg.boneyardTiles)
            {

                GameObject tile = GameObject.Find(t.name);
                if (tile != null)
                {
                    tile.transform.position = t.position;
                    tile.transform.rotation = Quaternion.Euler(t.rotation);
                }
            }
            afterDrawing = false;
        }
        else
        {
            afterDrawing = true;
        }

        foreach (SerializableTile t in sg.opponentTiles)
        {
            GameObject tile = GameObject.Find(t.name);
            if (tile != null)
            {
                tile.transform.position = t.position;
                tile.transform.rotation = Quaternion.Euler(t.rotation);
                opponentTiles.Add(tile);
                tiles.Remove(tile);

            }
        }
        foreach (SerializableTile t in sg.myTiles)
        {
            GameObject tile = GameObject.Find(t.name);
            if (tile != null)
            {
                tile.transform.position = t.position;
                tile.transform.rotation = Quaternion.Euler(t.rotation);
                myTiles.Add(tile);
                tiles.Remove(tile);
            }
        }

        foreach (SerializableTile t in sg.tableTiles)
        {
            GameObject tile = GameObject.Find(t.name);
            if (tile != null)
            {
                tile.transform.position = t.position;
                tile.transform.rotation = Quaternion.Euler(t.rotation);
                tableTiles.Add(tile);
                tiles.Remove(tile);
            }
        }

        if (!string.IsNullOrEmpty(sg.centerTile))
        {
            GameObject centerT = GameObject.Find(sg.centerTile);
            if (centerT != null)
            {
                centerTile = centerT;
            }
            else
            {
                Debug.Log("center tile not found");
            }
        }

        // Boneyard tiles still held here after an empty sent boneyard are destroyed, not hidden,
        // so they are gone for the rest of this scene.
        if (sg.boneyardTiles.Count == 0 && tiles.Count > 0)
        {

            foreach (GameObject t in tiles)
                Destroy(t);
            tiles.Clear();
        }

        endPlayed = sg.endPlayed;
        isFirstRound = sg.isFirstRound;
        lastMovedTileName = sg.lastMovedTileName;
        myScore = sg.myScore;
        opponentScore = sg.opponentScore;
        myScoreText.text = myScore.ToString();
        opponentScoreText.text = opponentScore.ToString();

        if (tiles.Count != 0)
        {
            status = GameStatus.DRAWING;
        }
        else
        {

            if (sg.status == GameStatus.START_ROUND_SENT)
                isStartRoundReceived = true;

            if (sg.lastMovedTileName != "")
            {
                status = GameStatus.PLAYING;
            }
            else
            {

                if (sg.endPlayed == EndPlayed.NONE)
                {
                    if (sg.centerTile == "")
                    {
                        ShowMessage("you start round");
                        canMove = true;
                        status = GameStatus.PLAYING;
                        myTurn = true;

                    }
                    else
                    {
                        ShowMessage("opponent passes", Color.yellow, valueFirst.ToString(), valueLast.ToString());

                        status = GameStatus.IDLE;
                        nextStatus = GameStatus.PLAYING;
                        nextMyTurn = myTurn = true;

                        ShowDialogBox("opponent passes dlg", OnClickOKYes);
                    }
                }
            }

        }


        valueFirst = sg.valueFirst;
        valueLast = sg.valueLast;
        canMove = true;
    }

    /// <summary>
    /// Applies an update from the opponent to a running game, split by mode. It can place the
    /// opponent's hand on first receipt, finish or resume dealing, or replay the opponent's last
    /// tile through OpponentMove, and otherwise it hands the turn to me.
    /// </summary>
    private void SetGameData(SerializableGameData sg)
    {
        afterDrawing = false;
        if (gameMode == GameGlobal.GameModes.BLOCK)
        {
            // An empty opponent hand marks the first update after dealing. Later updates leave the
            // opponent's hand to the replay below.
            if (opponentTiles.Count == 0)
            {
                foreach (SerializableTile t in sg.opponentTiles)
                {
                    GameObject tile = GameObject.Find(t.name);
                    if (tile != null)
                    {
                        tile.transform.position = t.position;
                        tile.transform.rotation = Quaternion.Euler(t.rotation);
                        opponentTiles.Add(tile);
                        tiles.Remove(tile);

                    }
                }
            }


            // An empty sent boneyard while tiles remain here means the deal ended on the sender's
            // side, so it is cleaned up locally. Otherwise, remaining local tiles mean dealing
            // continues, with the boneyard laid out as sent.
            if (sg.boneyardTiles.Count == 0 && tiles.Count != 0)
            {
                afterDrawing = true;
                CleanBoneyard();
                return;
            }
            else if (tiles.Count != 0)
            {

                foreach (SerializableTile t in sg.boneyardTiles)
                {
                    GameObject tile = GameObject.Find(t.name);
                    if (tile != null)
                    {
                        tile.transform.position = t.position;
                        tile.transform.rotation = Quaternion.Euler(t.rotation);
                    }
                }
                status = GameStatus.DRAWING;
                return;
            }

            if (sg.status == GameStatus.START_ROUND_SENT)
                isStartRoundReceived = true;

            // A named last tile that is not yet on the table is the opponent's move to replay. If
            // it is already on the table, or cannot be found, no new tile was played and the turn
            // comes to me.
            if (sg.lastMovedTileName != "")
            {
                GameObject t = GameObject.Find(sg.lastMovedTileName);
                if (t != null && !tableTiles.Contains(t))
                {
                    bool isMyTile = myTiles.Contains(t);
                    OpponentMove(t, sg.endPlayed, isMyTile);
                    // After the replay, the opponent's hand should match the sender's count, so
                    // the one local tile missing from the sent list is dropped. The break leaves
                    // the loop right after Remove; without it the List enumerator would throw
                    // InvalidOperationException on its next step.
                    if (sg.opponentTiles.Count != opponentTiles.Count)
                    {
                        foreach (GameObject op in opponentTiles)
                        {
                            if (!sg.opponentTiles.Exists(x => x.name == op.name))
                            {
                                opponentTiles.Remove(op);
                                break;
                            }
                        }
                    }
                }
                else
                {
                    myTurn = true;
                    status = GameStatus.PLAYING;
                    ShowMessage("your turn", valueFirst.ToString(), valueLast.ToString());
                }
            }
            else
            {
                if (sg.endPlayed == EndPlayed.NONE)
                {
                    if (sg.centerTile == "")
                    {
                        ShowMessage("you start round");
                        canMove = true;
                        status = GameStatus.PLAYING;
                        myTurn = true;

                    }
                    else
                    {
                        ShowMessage("opponent passes", Color.yellow, valueFirst.ToString(), valueLast.ToString());

                        status = GameStatus.IDLE;
                        nextStatus = GameStatus.PLAYING;
                        nextMyTurn = myTurn = true;

                        ShowDialogBox("opponent passes dlg", OnClickOKYes);
                    }

                }
                else
                {
                    Debug.Log(sg);
                    ShowMessage("error receiving");
                }

            }

        }
        else
        {

            // In DRAW mode the opponent's hand can grow. After the first receipt, any tile newly
            // listed for the opponent is added to that hand and released to physics, but only when
            // the last-moved name differs from the local one.
            if (opponentTiles.Count == 0)
            { // first time
                foreach (SerializableTile t in sg.opponentTiles)
                {
                    GameObject tile = GameObject.Find(t.name);
                    if (tile != null)
                    {
                        tile.transform.position = t.position;
                        tile.transform.rotation = Quaternion.Euler(t.rotation);
                        opponentTiles.Add(tile);
                        tiles.Remove(tile);

                    }
                }
            }
            else if (lastMovedTileName != sg.lastMovedTileName)
            {

                foreach (SerializableTile t in sg.opponentTiles)
                {
                    GameObject tile = GameObject.Find(t.name);
                    if (tile != null)
                    {
                        tile.transform.position = t.position;
                        tile.transform.rotation = Quaternion.Euler(t.rotation);
                        if (!opponentTiles.Contains(tile))
                        {
                            tile.GetComponent<Rigidbody>().isKinematic = false;
                            opponentTiles.Add(tile);
                            if (tiles.Contains(tile))
                            {
                                tiles.Remove(tile);
                            }
                        }
                    }
                }

                // A last-moved tile the opponent does not hold yet is given to that hand. It is
                // placed at x 0 and y 0.504 over the front rack, with physics on.
                if (sg.lastMovedTileName != "")
                {
                    GameObject t = GameObject.Find(sg.lastMovedTileName);
                    if (t != null && !opponentTiles.Contains(t))
                    {
                        opponentTiles.Add(t);
                        t.transform.position = new Vector3(0, dropHeight + 0.5f, -zTileHolder);
                        if (tiles.Contains(t))
                        {
                            tiles.Remove(t);

                        }
                        t.GetComponent<Rigidbody>().isKinematic = false;

                    }

                }

            }

            //check boneyard
            if (sg.status != GameStatus.START_ROUND_SENT)
            {
                foreach (SerializableTile t in sg.boneyardTiles)
                {
                    GameObject tile = GameObject.Find(t.name);

                    if (tile != null && tiles.Contains(tile))
                    {
                        if (t.position.x < -31)
                        {
                            if (tile.transform.position.x > -31)
                                afterDrawing = true;
                            tile.GetComponent<Rigidbody>().isKinematic = true;
                        }
                        tile.transform.position = t.position;
                        tile.transform.rotation = Quaternion.Euler(t.rotation);
                    }
                }
            }

            // No last move, tiles remaining, and the first boneyard tile above x -31 together
            // resume the deal.
            if (sg.lastMovedTileName == "" && tiles.Count > 0 && tiles[0].transform.position.x > -31)
            {
                status = GameStatus.DRAWING;
            }

            // A draw that just ended is cleaned up first, and the turn logic below is skipped for
            // this update.
            if (afterDrawing)
            {
                CleanBoneyard();
                return;
            }
            if (status != GameStatus.DRAWING)
            {


                if (sg.status == GameStatus.START_ROUND_SENT)
                    isStartRoundReceived = true;
                if (sg.lastMovedTileName != "")
                {
                    GameObject t = GameObject.Find(sg.lastMovedTileName);
                    if (t != null && !tableTiles.Contains(t))
                    {
                        bool isMyTile = myTiles.Contains(t);
                        OpponentMove(t, sg.endPlayed, isMyTile);
                        if (sg.opponentTiles.Count != opponentTiles.Count)
                        {
                            foreach (GameObject op in opponentTiles)
                            {
                                if (!sg.opponentTiles.Exists(x => x.name == op.name))
                                {
                                    opponentTiles.Remove(op);
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        myTurn = true;
                        status = GameStatus.PLAYING;
                        ShowMessage("your turn", valueFirst.ToString(), valueLast.ToString());
                    }
                }
                else
                {
                    if (sg.endPlayed == EndPlayed.NONE)
                    {
                        if (sg.centerTile == "")
                        {
                            ShowMessage("you start round");
                            canMove = true;
                            status = GameStatus.PLAYING;
                            myTurn = true;

                        }
                        else
                        {
                            ShowMessage("opponent passes", Color.yellow, valueFirst.ToString(), valueLast.ToString());

                            status = GameStatus.IDLE;
                            nextStatus = GameStatus.PLAYING;
                            nextMyTurn = myTurn = true;

                            ShowDialogBox("opponent passes dlg", OnClickOKYes);
                        }

                    }
                    else
                    {

                        ShowMessage("error receiving");
                    }

                }

            }

        }
    }

    /// <summary>
    /// Plays the shuffle sound when sound is on; no tiles are created here.
    /// </summary>
    private void CreateTiles()
    {

        if (isSoundOn)
        {
            soundSource.PlayOneShot(shuffleClip);
        }
    }

    /// <summary>
    /// Replays a received move of tile t at end pos, using the same placement rules as a local
    /// move. For FIRST and LAST, GetTargetTransform must run before the tile joins tableTiles and
    /// before the end value changes, because it reads the current end tile and the current end
    /// value.
    /// </summary>
    private void OpponentMove(GameObject t, EndPlayed pos, bool isMyTile)
    {
        TileBehaviour tb = t.GetComponent<TileBehaviour>();

        // CENTER opens the round. A tile still in my hand is shown as my own move through
        // MovingTile(true), which then passes the turn. Any other tile animates as the opponent's
        // move.
        if (pos == EndPlayed.CENTER)
        {
            centerTile = t;
            originPosition = new Vector3(t.transform.position.x, tileHeight + tableHeight, zTileHolder - 0.4f);
            t.transform.position = new Vector3(t.transform.position.x, tileHeight + tableHeight, t.transform.position.z);

            t.GetComponent<Rigidbody>().isKinematic = true;
            t.GetComponent<Collider>().enabled = false;

            tableTiles.Add(t);
            int selectedIndex = -1;
            if (isMyTile)
            {
                t.transform.rotation = Quaternion.Euler(0, 180, 0);
                selectedIndex = myTiles.IndexOf(t);
                myTiles.Remove(t);
            }
            else
            {
                t.transform.rotation = Quaternion.Euler(0, 0, 0);
                opponentTiles.Remove(t);

            }

            Vector3 tPos = new Vector3(0, tileHeight + tableHeight, 0);
            Vector3 tRot = new Vector3(-90, 0, 0);


            bool isDouble = tb.SideValue1 == tb.SideValue2;

            // Doubles lie at z 0 and other tiles at 90, matching DropTile and the CPU openings.
            tRot.z = isDouble ? 0 : 90;

            valueFirst = tb.SideValue1;
            valueLast = tb.SideValue2;
            movingTile = t;

            if (isMyTile)
            {
                ownTileTargetPosition = tPos;
                ownTileTargetRotation = tRot;
                selectedTile = t;

                this.selectedIndex = selectedIndex;
                ShowMessage("you starting", tb.SideValue1 > tb.SideValue2 ? tb.SideValue2 + "-" + tb.SideValue1 :
                            tb.SideValue1 + "-" + tb.SideValue2);
                status = GameStatus.IDLE;
                moveTile = true;
                tilePlayed = true;
                canMove = false;
                myTurn = true;
            }
            else
            {
                tileTargetPosition = tPos;
                tileTargetRotation = tRot;



                movingTile = t;
                ShowMessage("opponent playing", tb.SideValue1 > tb.SideValue2 ? tb.SideValue2 + "-" + tb.SideValue1 :
                           tb.SideValue1 + "-" + tb.SideValue2);

                status = GameStatus.MOVING;
            }

        }
        else if (pos == EndPlayed.FIRST)
        {
            t.transform.position = new Vector3(t.transform.position.x, tileHeight + tableHeight, t.transform.position.z);
            t.transform.rotation = Quaternion.Euler(0, 0, 0);
            t.GetComponent<Rigidbody>().isKinematic = true;
            t.GetComponent<Collider>().enabled = false;

            GetTargetTransform(-1, tb.SideValue1, tb.SideValue2, false);
            // The new open end is the other side of the tile. A first end of 4 and a tile 4-2 make
            // it 2, and a double keeps the value unchanged.
            valueFirst = tb.SideValue1 == valueFirst ? tb.SideValue2 : tb.SideValue1;
            tableTiles.Insert(0, t);
            opponentTiles.Remove(t);
            movingTile = t;
            ShowMessage("opponent playing", tb.SideValue1 > tb.SideValue2 ? tb.SideValue2 + "-" + tb.SideValue1 :
                          tb.SideValue1 + "-" + tb.SideValue2);

            status = GameStatus.MOVING;
        }
        else if (pos == EndPlayed.LAST)
        {
            t.transform.position = new Vector3(t.transform.position.x, tileHeight + tableHeight, t.transform.position.z);
            t.transform.rotation = Quaternion.Euler(0, 0, 0);
            t.GetComponent<Rigidbody>().isKinematic = true;
            t.GetComponent<Collider>().enabled = false;

            GetTargetTransform(tableTiles.Count, tb.SideValue1, tb.SideValue2, false);
            valueLast = tb.SideValue1 == valueLast ? tb.SideValue2 : tb.SideValue1;
            tableTiles.Add(t);
            opponentTiles.Remove(t);
            movingTile = t;
            ShowMessage("opponent playing", tb.SideValue1 > tb.SideValue2 ? tb.SideValue2 + "-" + tb.SideValue1 :
                          tb.SideValue1 + "-" + tb.SideValue2);

            status = GameStatus.MOVING;
        }

    }

    /// <summary>
    /// Coroutine that takes every rigidbody in the scene once. For each body found awake it waits a
    /// single frame, without checking that body again, and then it sets DRAWING.
    /// </summary>
    private IEnumerator CheckObjectsHaveStopped()
    {
        Rigidbody[] allObjects = FindObjectsOfType(typeof(Rigidbody)) as Rigidbody[];
        foreach (Rigidbody rb in allObjects)
        {
            if (rb != null)
                if (!rb.IsSleeping())
                {
                    yield return null;
                }
        }
        status = GameStatus.DRAWING;
    }

    /// <summary>
    /// Reports the match result and sets both flags first, so CLOSE waits for the reply and WIN
    /// does not report again. A challenge still waiting to be accepted is withdrawn. Otherwise the
    /// winner's id is mine when iWin is set and the current opponent's when not. The side whose
    /// turn it is completes the challenge, and the other side cancels it, both sending the game
    /// data.
    /// </summary>
    private void FinishMatch(bool iWin)
    {
        completeSent = true;
        gameOver = true;

        if (previousStatus == GameStatus.WAITING_ACCEPT)
        {
            ChallengeManager.instance.WithdrawChallenge(challengeId);
            return;
        }

        if (myTurn)
        {
            if (iWin)
            {
                ChallengeManager.instance.CompleteChallenge(GetGameData(), challengeId, AccountController.Instance.uuId);
            }
            else
            {
                ChallengeManager.instance.CompleteChallenge(GetGameData(), challengeId, ChallengeManager.instance.CurrentOpponent.UserId);

            }
        }
        else
        {
            if (iWin)
            {
                ChallengeManager.instance.CancelChallenge(GetGameData(), challengeId, AccountController.Instance.uuId);
            }
            else
            {
                ChallengeManager.instance.CancelChallenge(GetGameData(), challengeId, ChallengeManager.instance.CurrentOpponent.UserId);

            }
        }
    }

    /// <summary>
    /// Highlights whose turn it is. On my turn, BlinkOnTurn keeps alternating my border's colour
    /// until myTurn turns false.
    /// </summary>
    private void ChangeAvatarTurn()
    {
        if (myTurn)
        {
            myAvatarBorder.color = Color.yellow;
            opponentAvatarBorder.color = Color.white;
            StartCoroutine(BlinkOnTurn());
        }
        else
        {
            myAvatarBorder.color = Color.white;
            opponentAvatarBorder.color = Color.yellow;
        }
    }

    /// <summary>
    /// Sends the state to the opponent and idles. canMove must be computed before status is
    /// overwritten: after a finished deal (DRAWING_SENT) my hand stays locked, and otherwise it is
    /// freed.
    /// </summary>
    private void NextTurn()
    {
        ChallengeManager.instance.NextTurn(GetGameData(), challengeId);
        canMove = status != GameStatus.DRAWING_SENT;
        status = GameStatus.IDLE;
    }

    /// <summary>
    /// Uses the same two-pass randomizing as ShuffleTiles, sized by tiles.Count, but exchanges only
    /// positions and leaves rotations as they are.
    /// </summary>
    private void SwappingTiles()
    {
        for (int i = 0; i < tiles.Count; i++)
        {
            int pos = UnityEngine.Random.Range(0, tiles.Count);
            GameObject tempObj = tiles[pos];
            tiles.RemoveAt(pos);
            tiles.Add(tempObj);
        }

        for (int i = 0; i < tiles.Count; i++)
        {
            int pos1 = UnityEngine.Random.Range(0, tiles.Count);

            int randomX = UnityEngine.Random.Range(-1, 2);
            int randomZ = UnityEngine.Random.Range(-1, 2);
            GameObject t1 = tiles[pos1];
            Vector3 t1Pos = t1.transform.position;

            GameObject t2 = tiles[i];


            t1.transform.position = t2.transform.position;

            t2.transform.position = t1Pos;

        }

    }

    /// <summary>
    /// Handles DRAWING, which is the deal, and DRAWING_MORE, which is drawing during play in DRAW
    /// mode, acting on at most one grab and one release per frame.
    /// </summary>
    private void DrawingTiles()
    {
        canMove = false;

        // During the deal the last-moved name is cleared, so the data sent afterwards asks the
        // receiver to replay nothing.
        if (status != GameStatus.DRAWING_MORE)
        {
            lastMovedTileName = "";
        }

        // While the tile that completes the hand is being held, every other boneyard tile is
        // locked, so no one can take a tile too many. With 7 per hand the lock applies when 6 are
        // already in hand.
        if (isTouchDown && myTiles.Count >= tilesPerPerson - 1 && status != GameStatus.DRAWING_MORE)
        {
            foreach (GameObject tile in tiles)
            {
                if (tile != targetTile)
                    tile.GetComponent<VRTK_InteractableObject>().isGrabbable = false;
            }
        }

        if (isTouchUp)
        {

            GameObject t = targetTile;
            // Only a boneyard tile counts as a draw; releasing a tile from the hand has no effect
            // here.
            if (tiles.Contains(t))
            {
                t.GetComponent<Rigidbody>().isKinematic = true;
                t.GetComponent<VRTK_InteractableObject>().isGrabbable = false;

                if (status == GameStatus.DRAWING_MORE)
                {
                    float newX = 0;
                    // Drawn tiles alternate ends. An even hand count puts the tile one slot
                    // (0.032) left of the first tile, and an odd count puts it right of the last.
                    // Starting from 7 tiles, the first draw goes right and the next one left.
                    if (myTiles.Count % 2 == 0)
                    {
                        newX = myTiles[0].transform.position.x - (tileWidth + tileSep);
                        myTiles.Insert(0, t);
                    }
                    else
                    {
                        newX = myTiles[myTiles.Count - 1].transform.position.x + (tileWidth + tileSep);
                        myTiles.Add(t);
                    }
                    tiles.Remove(t);

                    TileBehaviour tb = t.GetComponent<TileBehaviour>();
                    tb.MoveTo(new Vector3(newX, yTileHolder, zTileHolder), new Vector3(-16, 180, 0), 0.01f, null);

                    // A playable draw ends drawing: the boneyard is hidden, and TileIsMoving
                    // returns to PLAYING once the tile settles. An unplayable draw with the
                    // boneyard now empty goes to PLAYING, so Playing() passes. Any other
                    // unplayable draw stays in DRAWING_MORE for another draw.
                    if (tb.SideValue1 == valueFirst || tb.SideValue2 == valueFirst || tb.SideValue1 == valueLast || tb.SideValue2 == valueLast)
                    {
                        status = GameStatus.IDLE;
                        HideDrawTiles();
                        StartCoroutine(TileIsMoving(tb));
                    }
                    else
                    {
                        if (tiles.Count == 0)
                        {

                            EnableMyTiles(true);
                            status = GameStatus.PLAYING;
                        }
                    }
                }
                else
                {
                    // A dealt tile goes to slot myTiles.Count, and the marker destroyed below has
                    // the same index, which is why both lines must run before the Add.
                    t.GetComponent<TileBehaviour>().MoveTo(new Vector3(xTileHolder +
                        myTiles.Count * (tileWidth + tileSep), yTileHolder, zTileHolder),
                        new Vector3(-16, 180, 0), 0.01f, null);

                    Destroy(myPlaceholders[myTiles.Count]);

                    myTiles.Add(t);

                    tiles.Remove(t);
                    // With a full hand, a CPU game moves on to the CPU's deal. Online, the turn
                    // passes. If the opponent has already dealt, this side finishes the deal by
                    // clearing leftovers in BLOCK mode or hiding them in DRAW mode. Either way the
                    // status ends as DRAWING_SENT.
                    if (myTiles.Count >= tilesPerPerson)
                    {
                        EnableMyTiles(true);
                        myPlaceholders.Clear();
                        if (isPlayingWithCPU)
                        {
                            status = GameStatus.DRAWING_CPU;
                        }
                        else
                        {
                            myTurn = false;

                            if (opponentTiles.Count > 0)
                            {
                                CleanBoneyard();

                                if (gameMode == GameGlobal.GameModes.BLOCK)
                                {
                                    tiles.Clear();

                                }
                                else
                                {
                                    foreach (GameObject tile in tiles)
                                    {
                                        tile.SetActive(false);
                                    }
                                }
                                isFirstRound = false;
                                ShowMessage("updating opponent");
                            }
                            else
                            {
                                ShowMessage("waiting opponent draw");
                            }
                            status = GameStatus.DRAWING_SENT;
                        }
                    }
                }
            }
        }


    }

    /// <summary>
    /// Animates one tile by one step each frame. With isOwn it moves selectedTile toward the own
    /// target; otherwise it moves movingTile toward the opponent target. MoveTowards steps 0.01
    /// units per frame, not per second, so a 0.5-unit trip takes 50 frames. On arrival the tile
    /// gets its final rotation, and it either snaps back to originPosition after a rejected drop or
    /// is lowered to table level with the highlight under it.
    /// </summary>
    private void MovingTile(bool isOwn)
    {
        GameObject mtile = null;
        Vector3 tileTargetPosition = Vector3.zero;
        Vector3 tileTargetRotation = Vector3.zero;
        if (isOwn)
        {
            mtile = selectedTile;
            tileTargetPosition = ownTileTargetPosition;
            tileTargetRotation = ownTileTargetRotation;
        }
        else
        {
            mtile = movingTile;
            tileTargetPosition = this.tileTargetPosition;
            tileTargetRotation = this.tileTargetRotation;
        }

        if (mtile != null)
        {

            mtile.transform.position = Vector3.MoveTowards(mtile.transform.position, tileTargetPosition, 0.01f);
            if (mtile.transform.position == tileTargetPosition)
            {

                mtile.transform.rotation = Quaternion.Euler(tileTargetRotation);
                // Only the return target from DropTile matches originPosition in x and z, because
                // placements always land on the table.
                if (tileTargetPosition.z == originPosition.z && tileTargetPosition.x == originPosition.x)
                {
                    mtile.transform.position = originPosition;
                }
                else
                {
                    mtile.transform.position = new Vector3(tileTargetPosition.x, bottomLeftPoint.position.y, tileTargetPosition.z);
                    tileHighlight.SetActive(true);
                    tileHighlight.transform.position = new Vector3(mtile.transform.position.x, bottomLeftPoint.position.y - 0.01f, mtile.transform.position.z);
                    // The highlight turns with the tile. A tile laid at z 90 gives a highlight at
                    // 0 about y, and a double at z 0 gives -90.
                    tileHighlight.transform.rotation = Quaternion.Euler(0, tileTargetRotation.z - 90, 0);
                }

                Debug.Log(mtile.name);
                Debug.Log(endPlayed);

                if (isSoundOn)
                {
                    soundSource.PlayOneShot(tileClip);
                }
                mtile.GetComponent<TileBehaviour>().stopMoving = true;
                lastMovedTileName = mtile.name;

                if (isOwn)
                {
                    selectedTile = null;
                    moveTile = false;
                    canMove = true;

                }
                else
                {
                    canMove = true;
                    movingTile = null;

                }

                // When my played tile lands, my turn ends: the rack closes over the empty slot and
                // the state waits for the opponent. A tile that was returned (tilePlayed false)
                // keeps my turn.
                if (isOwn && tilePlayed && myTurn)
                {

                    Debug.Log("***My Turn" + selectedIndex);
                    if (myTiles.Count > 0)
                    {
                        ShiftTiles(selectedIndex, -1);
                    }
                    myTurn = false;
                    tilePlayed = false;
                    afterDrawing = false;
                    status = GameStatus.WAITING_TURN;
                    ShowMessage("waiting turn", valueFirst.ToString(), valueLast.ToString());

                }
                else
                {
                    if (!isOwn && !myTurn)
                    {
                        if (afterDrawing)
                        {
                            ShowMessage("updating");
                            afterDrawing = false;
                            status = GameStatus.WAITING_TURN;
                            return;
                        }
                        myTurn = true;
                        status = GameStatus.PLAYING;
                        ShowMessage("your turn", valueFirst.ToString(), valueLast.ToString());
                    }
                }

            }
        }
    }

    /// <summary>
    /// Mouse-driven pick, reached from UpdateOld. GetSelectedTile raycasts under the pointer and
    /// only accepts my rack tiles. The picked tile is stood up at 180° about y, made kinematic and
    /// loses its collider.
    /// </summary>
    private void StartDragging()
    {
        Debug.Log("**start dragging");
        if (!isDragging)
        {
            selectedTile = GetSelectedTile();
            if (selectedTile != null)
            {
                canTurnAround = true;
                selectedIndex = myTiles.IndexOf(selectedTile);
                originPosition = new Vector3(selectedTile.transform.position.x, tileHeight + tableHeight, zTileHolder - 0.4f);
                isDragging = true;
                selectedTile.transform.rotation = Quaternion.Euler(0, 180, 0);

                selectedTile.GetComponent<Rigidbody>().isKinematic = true;
                selectedTile.GetComponent<Collider>().enabled = false;
            }
        }
    }

    /// <summary>
    /// Moves the dragged tile to where the mouse ray meets the plane set in InitGame. Once per
    /// drag, bringing the mouse into the bottom 10 pixels turns the tile end for end: both child
    /// faces rotate 180° and the side values swap, so 2-5 becomes 5-2 for placement.
    /// </summary>
    private void DragTile()
    {
        if (isDragging && frontCamera.enabled)
        {

            if (canTurnAround && Input.mousePosition.y <= 10)
            {
                selectedTile.transform.GetChild(0).transform.Rotate(0, 0, 180);
                selectedTile.transform.GetChild(1).transform.Rotate(0, 0, 180);
                TileBehaviour tb = selectedTile.GetComponent<TileBehaviour>();
                short dmyVal = tb.SideValue2;
                tb.SideValue2 = tb.SideValue1;
                tb.SideValue1 = dmyVal;

                canTurnAround = false;
            }

            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            plane.Raycast(ray, out float distance);
            Vector3 pos = ray.GetPoint(distance);
            selectedTile.transform.position = pos;

        }
    }

    /// <summary>
    /// Slides rack tiles to follow a change in myTiles, using the old indexes. DropTile calls it
    /// before reordering the list, and MovingTile calls it after the played tile has left the list.
    /// Any exception, such as an index out of range, is logged and the remaining moves are skipped.
    /// </summary>
    private void ShiftTiles(int from, int to)
    {
        Debug.Log("***ShiftTiles " + from + ", " + to);
        try
        {


            // A move from index 4 to 1 shifts tiles 1 to 3 right by tileWidth + tileSep (0.032). A
            // move from 1 to 4 shifts tiles 4, 3 and 2 left by the same amount. The selected tile
            // itself has already been placed by DropTile.
            if (to > -1)
            {
                if (from > to)
                {
                    for (int i = to; i < from; i++)
                    {
                        myTiles[i].transform.position = new Vector3(myTiles[i].transform.position.x + tileWidth + tileSep,
                            myTiles[i].transform.position.y, myTiles[i].transform.position.z);

                    }
                }
                else
                {
                    for (int i = to; i > from; i--)
                    {
                        myTiles[i].transform.position = new Vector3(myTiles[i].transform.position.x - tileWidth - tileSep,
                           myTiles[i].transform.position.y, myTiles[i].transform.position.z);
                    }

                }
            }
            else
            {

                // to = -1 means the tile at from has been removed. Tiles from that index on move
                // left by half a tile width and those before it move right by the same amount, so
                // the neighbours on each side of the gap come 0.028 closer.
                for (int i = from; i < myTiles.Count; i++)
                {
                    myTiles[i].transform.position = new Vector3(myTiles[i].transform.position.x - (tileWidth / 2),
                        myTiles[i].transform.position.y, myTiles[i].transform.position.z);

                }
                for (int i = from - 1; i >= 0; i--)
                {
                    myTiles[i].transform.position = new Vector3(myTiles[i].transform.position.x + (tileWidth / 2),
                        myTiles[i].transform.position.y, myTiles[i].transform.position.z);

                }
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
        }
    }

    /// <summary>
    /// Returns the first other rack tile whose width contains x, or selectedIndex when none does,
    /// meaning no reorder. A tile at x 0.064 covers 0.050 to 0.078.
    /// </summary>
    private int FindToTile(float x)
    {
        for (int i = 0; i < myTiles.Count; i++)
        {
            if (i != selectedIndex && x >= (myTiles[i].transform.position.x - (tileWidth / 2)) && x <= (myTiles[i].transform.position.x + (tileWidth / 2)))
            {
                return i;
            }
        }
        return selectedIndex;
    }

    /// <summary>
    /// Handles the release of a tile from my hand. A release with a z at or below bottomLeftPoint's
    /// z, or any release when it is not my turn, rearranges the rack. A release beyond that line is
    /// an attempted play, checked against the open ends.
    /// </summary>
    private void DropTile()
    {
        isDragging = false;
        selectedTile = targetTile;
        selectedIndex = myTiles.IndexOf(selectedTile);
        if (selectedTile.transform.position.z <= bottomLeftPoint.position.z || !myTurn)
        {
            int toTile = FindToTile(selectedTile.transform.position.x);

            tilePlayed = false;
            if (selectedIndex != toTile)
            {
                // The dropped tile takes the slot of the tile it landed on, upright on the rack,
                // and ShiftTiles then moves the tiles in between by one slot.
                selectedTile.transform.position = new Vector3(myTiles[toTile].transform.position.x, myTiles[toTile].transform.position.y, myTiles[toTile].transform.position.z);
                selectedTile.transform.rotation = Quaternion.Euler(-16, 180, 0);

                ShiftTiles(selectedIndex, toTile);
                myTiles.RemoveAt(selectedIndex);
                myTiles.Insert(toTile, selectedTile);
            }
            else
            {
                selectedTile.transform.position = originPosition;
                selectedTile.transform.rotation = Quaternion.Euler(-16, 180, 0);
            }
        }
        else
        {
            tilePlayed = true;
            TileBehaviour tb = selectedTile.GetComponent<TileBehaviour>();
            movingTile = selectedTile;
            // A tile that matches both ends goes to the end whose tile is nearer to where it was
            // dropped. With open ends 3 and 5, a 3-5 dropped nearer the first tile goes FIRST, and
            // valueFirst becomes 5.
            if (tableTiles.Count > 0)
            {
                if (tb.SideValue1 == valueFirst
                    || tb.SideValue1 == valueLast || tb.SideValue2 == valueFirst || tb.SideValue2 == valueLast)
                {

                    if (tb.SideValue1 == valueFirst || tb.SideValue2 == valueFirst)
                    {
                        if (tb.SideValue1 == valueLast || tb.SideValue2 == valueLast)
                        {
                            if (Vector3.Distance(selectedTile.transform.position, tableTiles[0].transform.position) <= Vector3.Distance(selectedTile.transform.position, tableTiles[tableTiles.Count - 1].transform.position))
                            {
                                endPlayed = EndPlayed.FIRST;
                                GetTargetTransform(-1, tb.SideValue1, tb.SideValue2, true);
                                valueFirst = tb.SideValue1 == valueFirst ? tb.SideValue2 : tb.SideValue1;
                                tableTiles.Insert(0, selectedTile);
                            }
                            else
                            {
                                endPlayed = EndPlayed.LAST;
                                GetTargetTransform(tableTiles.Count, tb.SideValue1, tb.SideValue2, true);
                                valueLast = tb.SideValue1 == valueLast ? tb.SideValue2 : tb.SideValue1;
                                tableTiles.Add(selectedTile);

                            }
                            tb.IsGrabbable = false;
                            myTiles.Remove(selectedTile);


                        }
                        else
                        {
                            endPlayed = EndPlayed.FIRST;
                            GetTargetTransform(-1, tb.SideValue1, tb.SideValue2, true);
                            valueFirst = tb.SideValue1 == valueFirst ? tb.SideValue2 : tb.SideValue1;
                            tableTiles.Insert(0, selectedTile);
                            myTiles.Remove(selectedTile);
                            tb.IsGrabbable = false;
                            ShowMessage("playing", tb.SideValue1 > tb.SideValue2 ? tb.SideValue2 + "-" + tb.SideValue1 :
                            tb.SideValue1 + "-" + tb.SideValue2);
                        }

                    }
                    else
                    {
                        endPlayed = EndPlayed.LAST;
                        GetTargetTransform(tableTiles.Count, tb.SideValue1, tb.SideValue2, true);
                        valueLast = tb.SideValue1 == valueLast ? tb.SideValue2 : tb.SideValue1;
                        tableTiles.Add(selectedTile);
                        myTiles.Remove(selectedTile);
                        tb.IsGrabbable = false;
                        ShowMessage("playing", tb.SideValue1 > tb.SideValue2 ? tb.SideValue2 + "-" + tb.SideValue1 :
                            tb.SideValue1 + "-" + tb.SideValue2);
                    }

                }
                else
                {
                    // A tile that matches neither end is sent back to where it was grabbed.
                    // tilePlayed stays false, so landing does not end the turn.
                    ownTileTargetPosition = originPosition;
                    ownTileTargetRotation = new Vector3(-16, 180, 0);
                    tilePlayed = false;
                    ShowMessage("invalid", valueFirst.ToString(), valueLast.ToString());
                }

            }
            else
            {
                // On an empty table any tile opens at the center, and its two sides become the two
                // open ends.
                Vector3 tPos = new Vector3(0, tileHeight + tableHeight, 0);
                Vector3 tRot = new Vector3(-90, 0, 0);

                endPlayed = EndPlayed.CENTER;
                bool isDouble = tb.SideValue1 == tb.SideValue2;

                tRot.z = isDouble ? 0 : 90;

                valueFirst = tb.SideValue1;
                valueLast = tb.SideValue2;
                centerTile = selectedTile;
                tableTiles.Add(selectedTile);
                myTiles.Remove(selectedTile);
                tb.IsGrabbable = false;

                ownTileTargetPosition = tPos;
                ownTileTargetRotation = tRot;
                ShowMessage("playing", tb.SideValue1 > tb.SideValue2 ? tb.SideValue2 + "-" + tb.SideValue1 :
                                tb.SideValue1 + "-" + tb.SideValue2);

            }

            // canMove is cleared so a later release can't start another drop while moveTile
            // animates this tile.
            canMove = false;
            moveTile = true;

        }
    }

    /// <summary>
    /// Computes the pose of a tile joining the chain next to its end neighbour. loc -1 means
    /// prepend, with tableTiles[0] as the neighbour. loc equal to tableTiles.Count means append,
    /// with the last tile as the neighbour. It must run before the tile is added and before
    /// valueFirst or valueLast changes. tableTiles must not be empty.
    /// </summary>
    private void GetTargetTransform(int loc, int val1, int val2, bool isOwn)
    {
        int locIndex = loc == -1 ? 0 : loc - 1;
        Vector3 tTablePos = tableTiles[locIndex].transform.position;
        Vector3 tTablePosNextRot = new Vector3(-90, 0, 0);
        TileBehaviour tbTable = tableTiles[locIndex].GetComponent<TileBehaviour>();
        bool isNewDouble = val1 == val2;
        bool isTableDouble = tbTable.SideValue1 == tbTable.SideValue2;

        int centerIndex = tableTiles.IndexOf(centerTile);
        // Offset of the new tile from the center tile. With the center at index 0, the first
        // prepend gives -1 and the first append gives 1.
        int index = loc - (centerIndex);

        // The end value the new tile has to match. It decides which way a non-double turns.
        int placedVal = loc == -1 ? valueFirst : valueLast;

        // Offsets found here step toward -x, so the first prepend (-1) goes left of the center.
        // The step is half the neighbour's length along x plus half the new tile's plus
        // tableTileSep: two non-doubles are 0.028 + 0.028 + 0.004 = 0.060 apart, and a non-double
        // next to a double 0.014 + 0.028 + 0.004 = 0.046.
        if (Array.Exists(this.upDir, item => item == index))
        {
            tTablePos.x -= isTableDouble ? tileWidth / 2 : tileHeight / 2;
            tTablePos.x -= isNewDouble ? tileWidth / 2 : tileHeight / 2;
            tTablePos.x -= tableTileSep;
            tTablePos.y = tileHeight + tableHeight;
            // A double turns to z 0. Other tiles turn to ±90, with the sign chosen by whether
            // placedVal is SideValue1.
            tTablePosNextRot.z = isNewDouble ? 0 : (placedVal == val1 ? -90 : 90);
        }
        else if (Array.Exists(this.cornerDir1, item => item == index))
        {
            // In these cases x moves by sign2 and z by sign1. At offset 5 both signs are 1: x
            // grows by half the neighbour's length plus 0.014 plus 0.004, z by 0.014, and the
            // rotation is 0 or 180. At -5 both signs are -1, and the rotation is -180 or 0.
            int sign1 = Math.Sign(index);
            int sign2 = index == -5 || index == 15 ? -1 : 1;
            tTablePos.x += isTableDouble ? (tileWidth / 2) * sign2 : (tileHeight / 2) * sign2;
            tTablePos.x += (tileWidth / 2) * sign2;
            tTablePos.x += tableTileSep * sign2;
            tTablePos.y = tileHeight + tableHeight;
            tTablePos.z += (tileWidth / 2) * sign1;

            tTablePosNextRot.z = placedVal == val1 ? ((sign1 - 1) * 90) : ((sign1 + 1) * 90);
        }
        else if (Array.Exists(this.cornerDir2, item => item == index))
        {
            // Here x stays at the neighbour's value and z moves a full tile length: 0.056 toward
            // the sign of the offset. The rotation follows the same 0 or ±180 rule as the case
            // above.
            int sign = Math.Sign(index);
            tTablePos.y = tileHeight + tableHeight;
            tTablePos.z += (tileHeight * sign);

            tTablePosNextRot.z = placedVal == val1 ? ((sign - 1) * 90) : ((sign + 1) * 90);
        }
        else if (Array.Exists(this.firstDownDir, item => item == index))
        {
            // Offsets found here step toward +x, using the neighbour's half width whether or not
            // it is a double, and shift z by 0.014 toward the sign of the offset.
            tTablePos.x += tileWidth / 2;
            tTablePos.x += isNewDouble ? tileWidth / 2 : tileHeight / 2;
            tTablePos.x += tableTileSep;
            tTablePos.z += (tileWidth / 2) * Math.Sign(index);
            tTablePos.y = tileHeight + tableHeight;

            tTablePosNextRot.z = isNewDouble ? 0 : (placedVal == val1 ? 90 : -90);
        }
        else if (Array.Exists(this.firstUpDir, item => item == index))
        {
            // Like the case above, but stepping toward -x with the opposite rotation signs.
            tTablePos.x -= (tileWidth / 2);
            tTablePos.x -= isNewDouble ? tileWidth / 2 : tileHeight / 2;
            tTablePos.x -= tableTileSep;
            tTablePos.z += (tileWidth / 2) * Math.Sign(index);

            tTablePos.y = tileHeight + tableHeight;
            tTablePosNextRot.z = isNewDouble ? 0 : (placedVal == val1 ? -90 : 90);
        }
        else
        {
            // Any offset found in no table, such as the first append at 1, steps toward +x by the
            // same sum used in the first case.
            tTablePos.x += isTableDouble ? tileWidth / 2 : tileHeight / 2;
            tTablePos.x += isNewDouble ? tileWidth / 2 : tileHeight / 2;
            tTablePos.x += tableTileSep;
            tTablePos.y = tileHeight + tableHeight;
            tTablePosNextRot.z = isNewDouble ? 0 : (placedVal == val1 ? 90 : -90);
        }

        // The result goes to the target fields that MovingTile reads, the own pair or the
        // opponent's.
        if (isOwn)
        {
            ownTileTargetPosition = tTablePos;
            ownTileTargetRotation = tTablePosNextRot;
        }
        else
        {
            tileTargetPosition = tTablePos;
            tileTargetRotation = tTablePosNextRot;
        }

    }

    /// <summary>
    /// Returns my rack tile under the mouse, using the main camera's ray. It returns null when the
    /// front camera is off, when nothing is hit, or when the hit object is not in my hand.
    /// </summary>
    private GameObject GetSelectedTile()
    {
        GameObject t = null;
        RaycastHit hit;
        if (frontCamera.enabled)
        {
            if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit))
            {
                GameObject selectedTile = hit.collider.gameObject;
                if (myTiles.Contains(selectedTile))
                {
                    t = selectedTile;
                }
            }
        }
        return t;
    }

    /// <summary>
    /// Ends the deal once every dealt tile has come to rest. While any hand tile is still moving it
    /// returns without changes, and the CLEANING_BONEYARD state calls it again on the next frame.
    /// </summary>
    private void CleanBoneyard()
    {

        foreach (GameObject tile in myTiles)
        {
            if (tile.GetComponent<TileBehaviour>().isMoving)
            {
                return;
            }
        }

        foreach (GameObject tile in opponentTiles)
        {
            if (tile.GetComponent<TileBehaviour>().isMoving)
            {
                return;
            }
        }




        // Both modes hide the leftovers. BLOCK also empties the list, so nothing can be drawn.
        // DRAW keeps the tiles for ShowDrawTiles.
        if (gameMode == GameGlobal.GameModes.BLOCK)
        {

            foreach (GameObject tile in tiles)
            {
                tile.SetActive(false);
            }
            tiles.Clear();
        }
        else
        {

            foreach (GameObject tile in tiles)
            {
                tile.SetActive(false);
            }
        }



        // The first round opens with START_PLAYING's highest double. Later rounds are opened by
        // the winner of the previous round: me with a free choice, or the opponent, who plays next
        // from WAITING_TURN.
        if (isFirstRound)
        {
            status = GameStatus.START_PLAYING;
        }
        else
        {
            if (playerStart)
            {
                myTurn = true;
                this.ShowMessage("you start round");
                canMove = true;
                status = GameStatus.PLAYING;
            }
            else
            {
                myTurn = false;
                if (isPlayingWithCPU)
                {
                    ShowMessage("cpu starts");
                }
                else
                {
                    ShowMessage("opponent starts");
                }

                canMove = true;
                endPlayed = EndPlayed.NONE;
                lastMovedTileName = "";
                status = GameStatus.WAITING_TURN;
            }
        }

        // Cleared for every later deal. The hand is made grabbable again for play.
        isFirstRound = false;

        foreach (GameObject tile in myTiles)
            tile.GetComponent<VRTK_InteractableObject>().isGrabbable = true;
    }

    /// <summary>
    /// Returns the tile of the highest double whose value is strictly above the incoming
    /// higherDouble, and raises higherDouble to that value. Passing -1 with a hand holding 2-2 and
    /// 4-4 returns 4-4 and sets 4. It returns null, leaving the value unchanged, when no double is
    /// higher.
    /// </summary>
    private GameObject GetHigherDouble(List<GameObject> tileList, ref int higherDouble)
    {
        GameObject higherDoubleTile = null;

        foreach (GameObject t in tileList)
        {
            TileBehaviour tb = t.GetComponent<TileBehaviour>();
            if (tb.SideValue1 == tb.SideValue2 && tb.SideValue1 > higherDouble)
            {
                higherDouble = tb.SideValue1;
                higherDoubleTile = t;
            }
        }

        return higherDoubleTile;
    }

    /// <summary>
    /// Picks the double whose pip value appears on the most tiles in the list, the double itself
    /// counted once. A tie keeps the double found first. For a hand of 2-2, 2-4, 2-6, 5-5 and 5-1,
    /// 2 appears on three tiles and 5 on two, so 2-2 is chosen.
    /// </summary>
    private GameObject GetDoubleWithHigherSet(List<GameObject> tileList, ref int higherDouble)
    {
        GameObject higherDoubleTile = null;
        int tileCount = -1;
        foreach (GameObject t in tileList)
        {
            TileBehaviour tb = t.GetComponent<TileBehaviour>();
            if (tb.SideValue1 == tb.SideValue2)
            {
                int countAux = CountTilesWithValue(tileList, tb.SideValue1);
                if (countAux > tileCount)
                {
                    tileCount = countAux;
                    higherDouble = tb.SideValue1;
                    higherDoubleTile = t;
                }
            }
        }
        return higherDoubleTile;
    }
    /// <summary>
    /// Opening choice when no double exists. It first finds the pip value from 0 to maxDouble that
    /// appears on the most tiles, with ties keeping the lower value. Then, among tiles carrying
    /// that value, it picks the one whose other side appears most often. For 1-3, 3-4, 4-6 and 3-0,
    /// 3 appears three times, and 3-4 wins because 4 appears twice. An empty list gives null.
    /// </summary>
    private GameObject GetTileWithHigherSet(List<GameObject> tileList)
    {
        GameObject tileWithHighSet = null;
        int maxCount = 0;
        int higherCount = 0;
        int higherCountTile = 0;
        for (int i = 0; i <= (int)maxDouble; i++)
        {
            int countAux = CountTilesWithValue(tileList, i);
            if (countAux > higherCountTile)
            {
                higherCountTile = countAux;
                higherCount = i;
            }
        }
        foreach (GameObject t in tileList)
        {
            TileBehaviour tb = t.GetComponent<TileBehaviour>();
            if (tb.SideValue1 == higherCount || tb.SideValue2 == higherCount)
            {
                int countAux = CountTilesWithValue(tileList, tb.SideValue1 == higherCount ? tb.SideValue2 : tb.SideValue1);
                if (countAux > maxCount)
                {
                    maxCount = countAux;
                    tileWithHighSet = t;
                }
            }
        }

        return tileWithHighSet;
    }

    /// <summary>
    /// Resets the board for the next round. Against the CPU the deal starts at once. Online, it
    /// starts only if the remote side has already started, and otherwise the state waits in
    /// START_ROUND_SENT.
    /// </summary>
    private void StartRound()
    {
        centerTile = null;
        endPlayed = EndPlayed.NONE;
        lastMovedTileName = "";
        InitTiles();
        InitPlaceholders();


        if (isPlayingWithCPU)
        {
            status = GameStatus.INITIALIZING;
        }
        else
        {
            if (isStartRoundReceived)
            {
                status = GameStatus.INITIALIZING;
            }
            else
            {
                status = GameStatus.START_ROUND_SENT;
                ShowMessage("waiting opponent continue");

            }
        }
    }

    /// <summary>
    /// Scores a finished round and returns true so callers skip their turn logic. A round ends when
    /// either hand is empty, or when neither hand can play. In DRAW mode a blocked game with
    /// boneyard tiles left is not over, because the player then draws. Reaching gameMaxScore ends
    /// the match. Otherwise a dialog leads to the next round.
    /// </summary>
    private bool CheckGameOver()
    {
        int myPipCount = 0;
        int opponentPipCount = 0;

        if (myTiles.Count == 0 || opponentTiles.Count == 0 || (!HasTile(opponentTiles) && !HasTile(myTiles)))
        {
            // Blocked means both hands still hold tiles but neither can play.
            bool isBlocked = myTiles.Count == 0 || opponentTiles.Count == 0 ? false : true;

            if (isBlocked && gameMode == GameGlobal.GameModes.DRAW && tiles.Count > 0)
            {
                return false;
            }

            foreach (GameObject t in myTiles)
            {
                TileBehaviour tb = t.GetComponent<TileBehaviour>();
                myPipCount += tb.SideValue1 + tb.SideValue2;
            }
            foreach (GameObject t in opponentTiles)
            {
                TileBehaviour tb = t.GetComponent<TileBehaviour>();
                opponentPipCount += tb.SideValue1 + tb.SideValue2;
                // The opponent's remaining tiles are revealed for scoring. They are lifted to half
                // a tile length plus tileSep above the table and turned 180° about y.
                t.transform.position = new Vector3(t.transform.position.x, tableHeight + tileHeight / 2 + tileSep, t.transform.position.z);
                t.transform.rotation = Quaternion.Euler(0, 180, 0);

            }
            Debug.Log(opponentPipCount + "," + myPipCount);

            // The hand with fewer pips wins the round. In POINT mode the winner scores the loser's
            // pips, and in ROUND mode 1. Example: my 5 against the opponent's 12 gives me 12
            // points.
            if (opponentPipCount > myPipCount)
            {
                if (scoreMode == GameGlobal.ScoreModes.ROUND)
                {
                    myScore += 1;
                }
                else
                {
                    myScore += opponentPipCount;
                }
                playerStart = true;
            }
            else if (opponentPipCount < myPipCount)
            {
                if (GameGlobal.ScoreMode == GameGlobal.ScoreModes.ROUND)
                {
                    opponentScore += 1;
                }
                else
                {
                    opponentScore += myPipCount;
                }
                playerStart = false;
            }
            else if (myTiles.Count == 0)
            {
                if (GameGlobal.ScoreMode == GameGlobal.ScoreModes.ROUND)
                {
                    myScore += 10;
                }
                playerStart = true;
            }
            else if (opponentTiles.Count == 0)
            {
                if (GameGlobal.ScoreMode == GameGlobal.ScoreModes.ROUND)
                {
                    opponentScore += 10;
                }
                playerStart = false;
            }
            else
            {
                // A tie scores nothing, and playerStart keeps its previous value.
                isTie = true;
            }

            myScoreText.text = myScore.ToString();
            opponentScoreText.text = opponentScore.ToString();
            if (isBlocked)
            {
                ShowMessage("game blocked");
            }
            else
            {
                ShowMessage("");
            }
            // In ROUND mode MaxScore counts rounds. With 2 of 3, the first side to win two rounds
            // takes the match.
            if (opponentScore >= gameMaxScore || myScore >= gameMaxScore)
            {
                if (opponentScore >= gameMaxScore)
                {
                    winner = LanguageManager.Instance.GetString("lose");
                }
                else
                {
                    winner = LanguageManager.Instance.GetString("win");
                }
                finalScore = LanguageManager.Instance.GetString("final score") + myDisplayName.text + ": " + myScore +
                    "  " + opponentDisplayName.text + ":" + opponentScore;

                status = GameStatus.WIN;
            }
            else
            {
                // The state waits on a dialog whose acknowledgement applies START_ROUND. Against
                // the CPU the dialog also offers No, which cancels the match. Online there is only
                // OK.
                status = GameStatus.IDLE;
                nextStatus = GameStatus.START_ROUND;
                nextMyTurn = false;
                canMove = false;
                string displayToPass = isTie ?
                    LanguageManager.Instance.GetString("tight") : playerStart ? LanguageManager.Instance.GetString("you win round") :
                    LanguageManager.Instance.GetString("opponent wins round");

                isTie = false;
                if (isPlayingWithCPU)
                {
                    displayToPass += "\r\n" + LanguageManager.Instance.GetString("want to continue");
                    ShowDialogBoxWithString(displayToPass, null, OnClickOKYes, OnClickNo);
                    Debug.Log(displayToPass);
                }
                else
                {
                    Debug.Log(displayToPass);
                    ShowDialogBoxWithString(displayToPass, OnClickOKYes);
                }
            }

            return true;


        }

        return false;
    }


    private void OpponentPlaying()
    {

    }

    private void EnableBoneyardTiles(bool enable)
    {
        foreach (GameObject t in tiles)
        {
            t.GetComponent<TileBehaviour>().IsGrabbable = enable;
        }
    }

    /// <summary>
    /// Runs once per frame in the CPU drawing states, taking one random boneyard tile each frame.
    /// During the deal the tile fills the next front slot and destroys its marker, and a full hand
    /// moves on to CLEANING_BONEYARD. During play it draws until a tile matches an end or the
    /// boneyard is empty.
    /// </summary>
    private void CPUDrawTile()
    {
        ShowMessage("cpu drawing");

        if (opponentTiles.Count < tilesPerPerson || status == GameStatus.DRAWING_MORE_CPU)
        {
            int index = UnityEngine.Random.Range(0, tiles.Count);
            GameObject t = tiles[index];

            if (status == GameStatus.DRAWING_MORE_CPU)
            {
                float newX = 0;
                // Drawn tiles alternate ends as in DrawingTiles. An even count goes left of the
                // first tile and an odd count right of the last, one slot (0.032) further out.
                if (opponentTiles.Count % 2 == 0)
                {
                    newX = opponentTiles[0].transform.position.x - (tileWidth + tileSep);
                    opponentTiles.Insert(0, t);
                }
                else
                {
                    newX = opponentTiles[opponentTiles.Count - 1].transform.position.x + (tileWidth + tileSep);
                    opponentTiles.Add(t);
                }
                tiles.Remove(t);
                TileBehaviour tb = t.GetComponent<TileBehaviour>();
                tb.MoveTo(new Vector3(newX, yTileHolder, -zTileHolder), new Vector3(-16, 0, 0), 0.01f, null);

                // A playable draw, or the last boneyard tile, stops drawing. TileIsMoving then
                // hides the boneyard and returns to WAITING_TURN, where the CPU tries again.
                if (tb.SideValue1 == valueFirst || tb.SideValue2 == valueFirst || tb.SideValue1 == valueLast || tb.SideValue2 == valueLast || tiles.Count == 0)
                {
                    status = GameStatus.IDLE;
                    StartCoroutine(TileIsMoving(tb, true));
                }
            }
            else
            {

                t.GetComponent<Rigidbody>().isKinematic = true;
                t.GetComponent<VRTK_InteractableObject>().isGrabbable = false;
                t.GetComponent<TileBehaviour>().MoveTo(new Vector3(xTileHolder +
                    opponentTiles.Count * (tileWidth + tileSep), yTileHolder, -zTileHolder),
                    new Vector3(-16, 0, 0), 0.01f, null);

                Destroy(frontPlaceholders[opponentTiles.Count]);

                opponentTiles.Add(t);
                tiles.Remove(t);
                if (opponentTiles.Count == tilesPerPerson)
                {
                    frontPlaceholders.Clear();
                    status = GameStatus.CLEANING_BONEYARD;
                }
            }
        }
    }

    /// <summary>
    /// The CPU level chosen in the menu, or restored from a save, selects the strategy.
    /// </summary>
    private void CPUPlaying()
    {
        if (cpuLevel == GameGlobal.CPULevels.ADVANCE)
        {
            CPUExpertMove();
        }
        else
        {
            CPUBeginnerMove();
        }
    }

    /// <summary>
    /// The advanced CPU. centerTile is null when the CPU opens a later round, because StartRound
    /// clears it. The CPU then opens with the double that has the most companions, or else with the
    /// best tile from GetTileWithHigherSet. Otherwise CPUFindBestTile chooses a tile to play.
    /// </summary>
    private void CPUExpertMove()
    {
        bool played = false;

        int doubleValue = -1;

        if (centerTile == null)
        {

            centerTile = GetDoubleWithHigherSet(opponentTiles, ref doubleValue);

            if (centerTile == null)
            {
                centerTile = GetTileWithHigherSet(opponentTiles);
            }

            GameObject t = centerTile;

            TileBehaviour tb = t.GetComponent<TileBehaviour>();

            t.transform.position = new Vector3(t.transform.position.x, tileHeight + tableHeight, t.transform.position.z);
            t.transform.rotation = Quaternion.Euler(0, 0, 0);

            t.GetComponent<Rigidbody>().isKinematic = true;
            t.GetComponent<Collider>().enabled = false;

            tableTiles.Add(t);
            opponentTiles.Remove(t);

            Vector3 tPos = new Vector3(0, tileHeight + tableHeight, 0);
            Vector3 tRot = new Vector3(-90, 0, 0);

            bool isNewDouble = tb.SideValue1 == tb.SideValue2;

            tRot.z = isNewDouble ? 0 : 90;

            valueFirst = tb.SideValue1;
            valueLast = tb.SideValue2;

            tileTargetPosition = tPos;
            tileTargetRotation = tRot;

            movingTile = t;

            ShowMessage("cpu playing", tb.SideValue1 > tb.SideValue2 ? tb.SideValue2 + "-" + tb.SideValue1 :
                            tb.SideValue1 + "-" + tb.SideValue2);

            played = true;
        }
        else
        {

            // The tile is played at the first end whenever it matches that end, even if it also
            // matches the last end.
            GameObject newTile = CPUFindBestTile(valueFirst, valueLast);

            if (newTile != null)
            {
                TileBehaviour tb = newTile.GetComponent<TileBehaviour>();

                if (tb.SideValue1 == valueFirst || tb.SideValue2 == valueFirst)
                {
                    newTile.transform.position = new Vector3(newTile.transform.position.x, tileHeight + tableHeight, newTile.transform.position.z);
                    newTile.transform.rotation = Quaternion.Euler(0, 0, 0);
                    newTile.GetComponent<Rigidbody>().isKinematic = true;
                    newTile.GetComponent<Collider>().enabled = false;

                    GetTargetTransform(-1, tb.SideValue1, tb.SideValue2, false);
                    valueFirst = tb.SideValue1 == valueFirst ? tb.SideValue2 : tb.SideValue1;
                    tableTiles.Insert(0, newTile);
                    opponentTiles.Remove(newTile);
                    movingTile = newTile;
                    ShowMessage("cpu playing", tb.SideValue1 > tb.SideValue2 ? tb.SideValue2 + "-" + tb.SideValue1 :
                          tb.SideValue1 + "-" + tb.SideValue2);

                    played = true;

                }
                else if (tb.SideValue1 == valueLast || tb.SideValue2 == valueLast)
                {

                    newTile.transform.position = new Vector3(newTile.transform.position.x, tileHeight + tableHeight, newTile.transform.position.z);
                    newTile.transform.rotation = Quaternion.Euler(0, 0, 0);
                    newTile.GetComponent<Rigidbody>().isKinematic = true;
                    newTile.GetComponent<Collider>().enabled = false;

                    GetTargetTransform(tableTiles.Count, tb.SideValue1, tb.SideValue2, false);
                    valueLast = tb.SideValue1 == valueLast ? tb.SideValue2 : tb.SideValue1;
                    tableTiles.Add(newTile);
                    opponentTiles.Remove(newTile);
                    movingTile = newTile;
                    ShowMessage("CPU Playing " + (tb.SideValue1 > tb.SideValue2 ? tb.SideValue2 + "-" + tb.SideValue1 :
                         tb.SideValue1 + "-" + tb.SideValue2));

                    played = true;
                }
            }
        }

        if (!played)
        {
            if (tiles.Count == 0)
            {
                if (isSoundOn)
                {
                    soundSource.PlayOneShot(passClip);
                }
                ShowMessage("opponent passes", Color.yellow, valueFirst.ToString(), valueLast.ToString());

                status = GameStatus.IDLE;
                nextStatus = GameStatus.PLAYING;
                nextMyTurn = myTurn = true;

                ShowDialogBox("opponent passes dlg", OnClickOKYes);
            }
            else
            {
                if (gameMode == GameGlobal.GameModes.DRAW)
                {

                    ShowDrawTiles(true);
                    ShowMessage("opponent drawing more");
                    status = GameStatus.DRAWING_MORE_CPU;
                }
            }
        }
        else
        {
            status = GameStatus.MOVING;
        }



    }

    /// <summary>
    /// Chooses the end that more tiles match (val1 on a tie), then the tile whose other side is
    /// most common in the hand, with ties going to the higher pip. For ends 2 and 5 and a hand of
    /// 2-1, 2-3, 5-3 and 3-3, end 2 has two tiles and 3 appears three times, so 2-3 is returned. It
    /// returns null when no tile matches.
    /// </summary>
    private GameObject CPUFindBestTile(int val1, int val2)
    {
        int count1 = 0;
        int count2 = 0;

        List<TileBehaviour> tb1list = new List<TileBehaviour>();
        List<TileBehaviour> tb2list = new List<TileBehaviour>();
        foreach (GameObject t in opponentTiles)
        {
            TileBehaviour tb = t.GetComponent<TileBehaviour>();
            if (tb.SideValue1 == val1 || tb.SideValue2 == val1)
            {
                tb1list.Add(tb);
                count1++;
            }
            if (tb.SideValue1 == val2 || tb.SideValue2 == val2)
            {
                tb2list.Add(tb);
                count2++;
            }
        }

        List<TileBehaviour> tbList = count1 >= count2 ? tb1list : tb2list;
        int valToFind = count1 >= count2 ? val1 : val2;
        int higherCount = 0;
        int higherCountTile = -1;

        foreach (TileBehaviour t in tbList)
        {
            int val2find = t.SideValue1 == valToFind ? t.SideValue2 : t.SideValue1;
            int count = CountTilesWithValue(opponentTiles, val2find);
            if (count >= higherCount)
            {
                if (count == higherCount)
                {
                    higherCountTile = higherCountTile > val2find ? higherCountTile : val2find;
                }
                else
                {
                    higherCount = count;
                    higherCountTile = val2find;
                }
            }
        }

        // When both ends are matched equally often, a tile for the second end replaces the choice
        // only if its other side is strictly more common.
        if (count1 == count2)
        {
            foreach (TileBehaviour t in tb2list)
            {

                int val2find = t.SideValue1 == val2 ? t.SideValue2 : t.SideValue1;
                int count = CountTilesWithValue(opponentTiles, val2find);
                if (count > higherCount)
                {
                    higherCount = count;
                    higherCountTile = val2find;
                    valToFind = val2;
                }
            }
        }

        return FindTileInList(opponentTiles, valToFind, higherCountTile);


    }

    /// <summary>
    /// The beginner CPU. It opens a later round with its highest double, or with the first tile in
    /// its hand. Otherwise it plays the first tile, in hand order, that matches the first end, or
    /// failing that the last end. Passing and drawing follow the same rules as the advanced CPU.
    /// </summary>
    private void CPUBeginnerMove()
    {
        bool played = false;

        int doubleValue = -1;

        if (centerTile == null)
        {

            centerTile = GetHigherDouble(opponentTiles, ref doubleValue);

            if (centerTile == null)
            {
                centerTile = opponentTiles[0];
            }

            GameObject t = centerTile;

            TileBehaviour tb = t.GetComponent<TileBehaviour>();

            t.transform.position = new Vector3(t.transform.position.x, tileHeight + tableHeight, t.transform.position.z);
            t.transform.rotation = Quaternion.Euler(0, 0, 0);

            t.GetComponent<Rigidbody>().isKinematic = true;
            t.GetComponent<Collider>().enabled = false;

            tableTiles.Add(t);
            opponentTiles.Remove(t);

            Vector3 tPos = new Vector3(0, tileHeight + tableHeight, 0);
            Vector3 tRot = new Vector3(-90, 0, 0);

            bool isNewDouble = tb.SideValue1 == tb.SideValue2;

            tRot.z = isNewDouble ? 0 : 90;

            valueFirst = tb.SideValue1;
            valueLast = tb.SideValue2;

            tileTargetPosition = tPos;
            tileTargetRotation = tRot;

            movingTile = t;

            ShowMessage("cpu playing", tb.SideValue1 > tb.SideValue2 ? tb.SideValue2 + "-" + tb.SideValue1 :
                            tb.SideValue1 + "-" + tb.SideValue2);

            played = true;
        }

        else
        {

            // The loop breaks right after removing a tile, since changing opponentTiles during the
            // foreach would make its enumerator throw.
            foreach (GameObject t in opponentTiles)
            {
                TileBehaviour tb = t.GetComponent<TileBehaviour>();

                if (tb.SideValue1 == valueFirst || tb.SideValue2 == valueFirst)
                {
                    t.transform.position = new Vector3(t.transform.position.x, tileHeight + tableHeight, t.transform.position.z);
                    t.transform.rotation = Quaternion.Euler(0, 0, 0);
                    t.GetComponent<Rigidbody>().isKinematic = true;
                    t.GetComponent<Collider>().enabled = false;

                    GetTargetTransform(-1, tb.SideValue1, tb.SideValue2, false);
                    valueFirst = tb.SideValue1 == valueFirst ? tb.SideValue2 : tb.SideValue1;
                    tableTiles.Insert(0, t);
                    opponentTiles.Remove(t);
                    movingTile = t;
                    ShowMessage("cpu playing", tb.SideValue1 > tb.SideValue2 ? tb.SideValue2 + "-" + tb.SideValue1 :
                          tb.SideValue1 + "-" + tb.SideValue2);

                    played = true;
                    break;

                }
                else if (tb.SideValue1 == valueLast || tb.SideValue2 == valueLast)
                {

                    t.transform.position = new Vector3(t.transform.position.x, tileHeight + tableHeight, t.transform.position.z);
                    t.transform.rotation = Quaternion.Euler(0, 0, 0);
                    t.GetComponent<Rigidbody>().isKinematic = true;
                    t.GetComponent<Collider>().enabled = false;

                    GetTargetTransform(tableTiles.Count, tb.SideValue1, tb.SideValue2, false);
                    valueLast = tb.SideValue1 == valueLast ? tb.SideValue2 : tb.SideValue1;
                    tableTiles.Add(t);
                    opponentTiles.Remove(t);
                    movingTile = t;
                    ShowMessage("cpu playing", tb.SideValue1 > tb.SideValue2 ? tb.SideValue2 + "-" + tb.SideValue1 :
                          tb.SideValue1 + "-" + tb.SideValue2);

                    played = true;
                    break;
                }
            }
        }

        if (!played)
        {
            if (tiles.Count == 0)
            {
                if (isSoundOn)
                {
                    soundSource.PlayOneShot(passClip);
                }
                ShowMessage("opponent passes", Color.yellow, valueFirst.ToString(), valueLast.ToString());
                status = GameStatus.IDLE;
                nextStatus = GameStatus.PLAYING;
                nextMyTurn = myTurn = true;
                ShowDialogBox("opponent passes dlg", OnClickOKYes);
            }
            else
            {
                if (gameMode == GameGlobal.GameModes.DRAW)
                {

                    ShowDrawTiles(true);
                    ShowMessage("opponent drawing more");
                    status = GameStatus.DRAWING_MORE_CPU;
                }
            }
        }
        else
        {
            status = GameStatus.MOVING;
        }
    }

    /// <summary>
    /// Counts tiles showing val on either side. A double counts once: for 3-3, 3-5 and 1-2, val 3
    /// gives 2.
    /// </summary>
    private int CountTilesWithValue(List<GameObject> tileList, int val)
    {
        int count = 0;

        foreach (GameObject t in tileList)
        {
            TileBehaviour tb = t.GetComponent<TileBehaviour>();
            if (tb.SideValue1 == val || tb.SideValue2 == val)
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Returns the first tile with exactly these two sides in either order, or null.
    /// </summary>
    private GameObject FindTileInList(List<GameObject> tileList, int val1, int val2)
    {
        GameObject foundTile = null;
        foreach (GameObject t in tileList)
        {
            TileBehaviour tb = t.GetComponent<TileBehaviour>();
            if ((tb.SideValue1 == val1 && tb.SideValue2 == val2) ||
                            ((tb.SideValue1 == val2 && tb.SideValue2 == val1)))
            {
                foundTile = t;
                break;
            }
        }

        return foundTile;
    }

    /// <summary>
    /// True when any tile in the list matches an open end, or when centerTile is null, meaning the
    /// table is empty and any tile can open. An empty list gives false.
    /// </summary>
    private bool HasTile(List<GameObject> tileList)
    {
        foreach (GameObject t in tileList)
        {
            TileBehaviour tb = t.GetComponent<TileBehaviour>();

            if (tb.SideValue1 == valueFirst || tb.SideValue2 == valueFirst ||
                centerTile == null || tb.SideValue1 == valueLast || tb.SideValue2 == valueLast)
            {
                return true;
            }

        }
        return false;
    }

    /// <summary>
    /// Waits until the drawn tile stops moving. My draw then re-enables my hand and returns to
    /// PLAYING. The CPU's draw hides the boneyard and returns to WAITING_TURN so the CPU can play.
    /// </summary>
    private IEnumerator TileIsMoving(TileBehaviour tb, bool isCPU = false)
    {
        while (tb.isMoving)
        {
            yield return null;
        }

        if (!isCPU)
        {
            EnableMyTiles(true);

            canMove = true;
            status = GameStatus.PLAYING;
        }
        else
        {
            HideDrawTiles();

            status = GameStatus.WAITING_TURN;

        }
    }

    /// <summary>
    /// Slides the boneyard row one unit in x per frame, between startpos and
    /// -scramblingStartLocationX + 1. startpos is -32 - 0.032 × tiles.Count. Tiles are spaced by
    /// each collider's local size.x plus tileSep. Sliding in ends in DRAWING_MORE, and sliding out
    /// ends in PLAYING.
    /// </summary>
    private IEnumerator SlideTiles(bool slideIn)
    {
        float startpos = -32 - ((tileWidth + tileSep) * tiles.Count);
        float x = slideIn ? startpos : -scramblingStartLocationX + 1;
        int i = 0;
        float inc = slideIn ? 1 : -1;
        while (slideIn ? x < (-scramblingStartLocationX + 1) : x > startpos)
        {
            i = 0;
            foreach (GameObject t in tiles)
            {
                t.transform.position = new Vector3(x + ((t.GetComponent<BoxCollider>().size.x + tileSep) * i), t.transform.position.y, t.transform.position.z);
                i++;
            }
            x += inc;
            yield return null;
        }

        if (slideIn)
        {
            status = GameStatus.DRAWING_MORE;
        }
        else
        {
            canMove = true;
            status = GameStatus.PLAYING;
        }
    }

    private void EnableMyTiles(bool enable)
    {
        foreach (GameObject t in myTiles)
        {
            t.GetComponent<TileBehaviour>().IsGrabbable = enable;
        }
    }

    private void Playing()
    {
        if (myTurn)
        {
            if (!HasTile(myTiles))
            {
                // In BLOCK, or in DRAW with the boneyard empty, a player with no playable tile
                // passes and the turn goes to the opponent after the dialog.
                if (gameMode == GameGlobal.GameModes.BLOCK || tiles.Count == 0)
                {
                    endPlayed = EndPlayed.NONE;
                    status = GameStatus.IDLE;
                    nextMyTurn = false;
                    lastMovedTileName = "";
                    nextStatus = GameStatus.WAITING_TURN;
                    ShowMessage("you passed");
                    if (isSoundOn)
                    {
                        soundSource.PlayOneShot(passClip);
                    }
                    ShowDialogBox("you pass", OnClickOKYes);
                }
                else if (gameMode == GameGlobal.GameModes.DRAW)
                {
                    // In DRAW mode with tiles left, the boneyard is laid out and my hand locked,
                    // and DrawingTiles takes the draws.
                    status = GameStatus.IDLE;
                    canMove = false;
                    ShowDrawTiles();
                    EnableMyTiles(false);
                    status = GameStatus.DRAWING_MORE;
                }
            }
            else
            {
                // With a playable tile the state idles, and play continues through the release
                // handling in Update.
                status = GameStatus.IDLE;
            }
        }
    }

    /// <summary>
    /// Hides the boneyard tiles but keeps them in tiles, so ShowDrawTiles can bring them back.
    /// </summary>
    private void HideDrawTiles()
    {
        foreach (GameObject t in tiles)
        {
            t.SetActive(false);
        }
    }

    /// <summary>
    /// Lays the boneyard out in rows of 7 from bottomLeftPoint, 0.032 apart in x, turned 90° about
    /// x. Grabbing is allowed only for my draws. Row z is z × tileHeight + tileSep, so rows sit at
    /// +0.004, +0.060 and +0.116. With 10 tiles, 7 go in row 0 and 3 in row 1.
    /// </summary>
    private void ShowDrawTiles(bool isCPU = false)
    {
        int xcount = 7;
        int x = 0;
        int z = 0;
        foreach (GameObject t in tiles)
        {

            t.transform.position = new Vector3(bottomLeftPoint.position.x + (x * (tileWidth + tileSep)), bottomLeftPoint.position.y,
            bottomLeftPoint.position.z + (z * tileHeight + tileSep));
            t.transform.rotation = Quaternion.Euler(90f, 0, 0);
            t.SetActive(true);
            if (!isCPU)
            {
                t.GetComponent<VRTK_InteractableObject>().isGrabbable = true;
            }
            else
            {
                t.GetComponent<VRTK_InteractableObject>().isGrabbable = false;
            }
            x++;
            if (x == xcount)
            {
                x = 0;
                z++;
            }
        }
    }

    private void ShowMessage(string msg, string par1 = "", string par2 = "")
    {
        ShowMessage(msg, Color.white, par1, par2);
    }

    /// <summary>
    /// msg is a LanguageManager key. Its text is formatted with par1 and par2 when par2 is given,
    /// with par1 alone when only par1 is given, and used as it is otherwise. The text also goes to
    /// the log.
    /// </summary>
    private void ShowMessage(string msg, Color color, string par1 = "", string par2 = "")
    {
        if (par2 != "")
        {

            msg = string.Format(LanguageManager.Instance.GetString(msg), par1, par2);
        }
        else
        {
            if (par1 != "")
            {

                msg = string.Format(LanguageManager.Instance.GetString(msg), par1);
            }
            else
            {
                msg = LanguageManager.Instance.GetString(msg);
            }
        }

        messageText.text = msg;
        messageText.color = color;
        Debug.Log(msg);
    }

    /// <summary>
    /// Shows msg as given, not as a language key. The empty key keeps ShowDialogBox from looking it
    /// up, and the text is then set directly.
    /// </summary>
    private void ShowDialogBoxWithString(string msg, UnityAction okAction, UnityAction yesAction = null, UnityAction noAction = null, UnityAction cancelAction = null)
    {
        ShowDialogBox("", okAction, yesAction, noAction, cancelAction);
        modalText.text = msg;
    }

    /// <summary>
    /// The win dialog. It shows the given text and also puts the game-over message in the message
    /// bar.
    /// </summary>
    private void ShowDialogBoxWin(string msg, UnityAction okAction)
    {
        ShowDialogBox("", okAction);
        modalText.text = msg;
        ShowMessage("game over");
    }

    /// <summary>
    /// Opens the shared modal dialog. The trigger is bound to okAction, or to yesAction when both
    /// yes and no exist, and is left as it was otherwise. Each button appears only when it has an
    /// action. msg is a language key, so an empty one leaves the text as it was.
    /// </summary>
    private void ShowDialogBox(string msg, UnityAction okAction, UnityAction yesAction = null, UnityAction noAction = null, UnityAction cancelAction = null)
    {
        isModal = true;

        if (okAction != null)
        {
            triggerAction = okAction;

        }
        else if (yesAction != null && noAction != null)
        {
            triggerAction = yesAction;
        }

        if (msg != "")
        {
            modalText.text = LanguageManager.Instance.GetString(msg);
        }

        BindDialogButton(okButton, okAction);
        BindDialogButton(yesButton, yesAction);
        BindDialogButton(noButton, noAction);
        BindDialogButton(cancelButton, cancelAction);
        modalDialog.SetActive(true);
    }

    /// <summary>
    /// A dialog button shows only with its action. Its click clears the trigger first, so a
    /// dialog answered by button leaves no action behind on the trigger.
    /// </summary>
    private void BindDialogButton(Button button, UnityAction action)
    {
        // The same buttons serve every dialog, so earlier runtime listeners are removed first;
        // otherwise an older dialog's action would run as well.
        button.onClick.RemoveAllListeners();
        button.gameObject.SetActive(action != null);
        if (action != null)
        {
            button.onClick.AddListener(delegate
            {
                triggerAction = null;
                action();
            });
        }
    }

    /// <summary>
    /// Closes the dialog and applies the deferred status and turn. Every pause that sets status
    /// IDLE with nextStatus and nextMyTurn resumes here.
    /// </summary>
    private void OnClickOKYes()
    {
        triggerAction = null;
        modalDialog.SetActive(false);
        isModal = false;

        status = nextStatus;
        myTurn = nextMyTurn;
    }

    public void OnShareClick()
    {
        StartCoroutine(StartSharing());
    }

    /// <summary>
    /// Waits for the share manager to initialize, logs in, waits until IsLoggedIn is true, then
    /// hides the share button. It shares only when no login error is reported, with the title
    /// formatted with bidCoins.
    /// </summary>
    private IEnumerator StartSharing()
    {
        while (!FacebookManager.Instance.IsInitialized)
        {
            yield return null;
        }
        FacebookManager.Instance.Login();
        while (!FacebookManager.Instance.IsLoggedIn)
        {
            yield return null;
        }
        shareButton.gameObject.SetActive(false);
        if (!FacebookManager.Instance.IsLoggedInError)
        {
            FacebookManager.Instance.Share(string.Format(LanguageManager.Instance.GetString("share title"), bidCoins), LanguageManager.Instance.GetString("share desc"));
        }
    }

    /// <summary>
    /// Closes the dialog and cancels the match. Update then reports a loss when playing online, and
    /// loads the menu scene through CLOSE.
    /// </summary>
    private void OnClickNo()
    {
        modalDialog.SetActive(false);
        isModal = false;
        status = GameStatus.CANCEL;
    }

    /// <summary>
    /// Swaps the positions and rotations of the two cameras; which camera is enabled stays
    /// unchanged.
    /// </summary>
    public void OnCameraChange()
    {
        Vector3 tPos = topCamera.gameObject.transform.position;
        Vector3 tRot = topCamera.gameObject.transform.rotation.eulerAngles;

        topCamera.gameObject.transform.position = frontCamera.gameObject.transform.position;
        topCamera.gameObject.transform.rotation = Quaternion.Euler(frontCamera.gameObject.transform.rotation.eulerAngles);

        frontCamera.gameObject.transform.position = tPos;
        frontCamera.gameObject.transform.rotation = Quaternion.Euler(tRot);
    }

    public void OnNotifications()
    {

    }

    /// <summary>
    /// Exit from the menu panel, asking first. A CPU game that is idle or waiting offers save,
    /// leave without saving, or cancel. Online, leaving is a cancel, which FinishMatch reports as a
    /// loss. During the deal, a CPU game may leave, and an online one only on my turn. Any other
    /// status just closes the panel.
    /// </summary>
    public void OnExit()
    {
        menuPanel.SetActive(false);
        previousStatus = GameStatus.IDLE;
        if (status == GameStatus.IDLE || status == GameStatus.WAITING_ACCEPT || status == GameStatus.WAITING_START)
        {
            if (isPlayingWithCPU)
            {

                ShowDialogBox("want to save", null, OnSaveYes, OnClickNo, OnCloseCancel);
            }
            else
            {
                if (status == GameStatus.WAITING_ACCEPT)
                {
                    // Taken at the moment of the click, previousStatus is still WAITING_ACCEPT, so
                    // FinishMatch withdraws the challenge instead of completing it.
                    ShowDialogBox("want to exit", null, delegate
                    {
                        modalDialog.SetActive(false);
                        isModal = false;
                        previousStatus = status;
                        status = GameStatus.CANCEL;

                    }, delegate
                    {

                        modalDialog.SetActive(false);
                        isModal = false;
                    });
                }
                else
                {
                    ShowDialogBox("if leave lose", null, delegate
                    {
                        modalDialog.SetActive(false);
                        isModal = false;
                        status = GameStatus.CANCEL;

                    }, delegate
                    {

                        modalDialog.SetActive(false);
                        isModal = false;
                    });
                }
            }

        }
        else if (status == GameStatus.DRAWING)
        {
            if (isPlayingWithCPU)
            {
                ShowDialogBox("want to exit", null, OnClickNo, OnCloseCancel);
            }
            else
            {
                if (myTurn)
                {
                    ShowDialogBox("want to leave", null, delegate
                    {
                        modalDialog.SetActive(false);
                        isModal = false;
                        status = GameStatus.CANCEL;
                    }, delegate
                    {

                        modalDialog.SetActive(false);
                        isModal = false;
                    });
                }
            }
        }
    }

    /// <summary>
    /// Saves, then leaves through CANCEL. A CPU game reports nothing to ChallengeManager.
    /// </summary>
    private void OnSaveYes()
    {
        SaveGame();
        modalDialog.SetActive(false);
        isModal = false;
        status = GameStatus.CANCEL;
    }

    /// <summary>
    /// Builds the message for the opponent, seen from the opponent's side. My hand becomes
    /// sg.opponentTiles and the opponent's hand becomes sg.myTiles. Hand tiles get x negated (0.05
    /// becomes -0.05), y 0.204, and z 0.4 inside the receiver's rack. Names and scores are swapped
    /// the same way. Table and boneyard poses are sent as they are. An exception is logged and the
    /// partly filled data is still returned.
    /// </summary>
    private SerializableGameData GetGameData()
    {
        SerializableGameData sg = new SerializableGameData();

        try
        {

            foreach (GameObject t in myTiles)
            {
                sg.opponentTiles.Add(new SerializableTile
                {
                    name = t.name,
                    position = new Vector3(t.transform.position.x * -1, dropHeight + 0.2f, -zTileHolder + 0.4f),
                    rotation = new Vector3(0, 0, 0)
                });
            }


            foreach (GameObject t in tableTiles)
            {
                sg.tableTiles.Add(new SerializableTile
                {
                    name = t.name,
                    position = t.transform.position,
                    rotation = t.transform.rotation.eulerAngles
                });
            }

            foreach (GameObject t in tiles)
            {
                sg.boneyardTiles.Add(new SerializableTile
                {
                    name = t.name,
                    position = t.transform.position,
                    rotation = t.transform.rotation.eulerAngles
                });
            }
            foreach (GameObject t in opponentTiles)
            {
                sg.myTiles.Add(new SerializableTile
                {
                    name = t.name,
                    position = new Vector3(t.transform.position.x * -1, dropHeight + 0.2f, zTileHolder + 0.4f),
                    rotation = new Vector3(0, 180, 0)
                });
            }


            sg.gameMaxScore = gameMaxScore;
            sg.maxValue = (int)maxDouble;
            sg.opponentDisplayName = myDisplayName.text; // you are opponent here
            sg.myDisplayName = opponentDisplayName.text; // i am my opponent
            sg.opponentScore = myScore;
            sg.myScore = opponentScore;
            sg.isFirstRound = isFirstRound;
            sg.cpuLevel = cpuLevel;
            sg.valueFirst = valueFirst;
            sg.valueLast = valueLast;
            sg.lastMovedTileName = lastMovedTileName;
            if (centerTile != null)
            {
                sg.centerTile = centerTile.name;
            }
            sg.isPlayingWithTeams = GameGlobal.IsPlayingWithTeams;
            sg.numberOfPlayers = GameGlobal.NumberOfPlayers;
            sg.status = status;
            sg.endPlayed = endPlayed;
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
        }

        return sg;
    }

    /// <summary>
    /// Saves the CPU game from this player's own view, without mirroring, as JSON under the
    /// PlayerPrefs key SavedGame, which LoadGame reads.
    /// </summary>
    private void SaveGame()
    {
        SerializableGameData sg = new SerializableGameData();
        foreach (GameObject t in myTiles)
        {
            sg.myTiles.Add(new SerializableTile
            {
                name = t.name,
                position = t.transform.position,
                rotation = t.transform.rotation.eulerAngles
            });
        }
        foreach (GameObject t in opponentTiles)
        {
            sg.opponentTiles.Add(new SerializableTile
            {
                name = t.name,
                position = t.transform.position,
                rotation = t.transform.rotation.eulerAngles
            });
        }
        foreach (GameObject t in tableTiles)
        {
            sg.tableTiles.Add(new SerializableTile
            {
                name = t.name,
                position = t.transform.position,
                rotation = t.transform.rotation.eulerAngles
            });
        }
        foreach (GameObject t in tiles)
        {
            sg.boneyardTiles.Add(new SerializableTile
            {
                name = t.name,
                position = t.transform.position,
                rotation = t.transform.rotation.eulerAngles
            });
        }
        sg.gameMaxScore = gameMaxScore;
        sg.maxValue = (int)maxDouble;
        sg.myDisplayName = myDisplayName.text;
        sg.opponentDisplayName = opponentDisplayName.text;
        sg.myScore = myScore;
        sg.opponentScore = opponentScore;
        sg.isFirstRound = isFirstRound;
        sg.cpuLevel = cpuLevel;
        sg.valueFirst = valueFirst;
        sg.valueLast = valueLast;
        sg.centerTile = centerTile != null ? centerTile.name : "";

        string s = JsonUtility.ToJson(sg);

        PlayerPrefs.SetString("SavedGame", s);
    }

    /// <summary>
    /// Restores a CPU game saved by SaveGame. A missing save shows a dialog whose OK leads to
    /// CANCEL and back to the menu scene. Otherwise it restores the set, names, scores and open
    /// ends, then the tiles by name, and resumes on my turn.
    /// </summary>
    private void LoadGame()
    {

        string json = PlayerPrefs.GetString("SavedGame", "");
        // Cleared first, so a later Start in this scene does not load the save again.
        GameGlobal.IsLoadGame = false;
        if (json != "")
        {

            SerializableGameData sg = JsonUtility.FromJson<SerializableGameData>(json);
            // maxDouble must be restored before InitTiles, which uses it to choose how many tiles
            // to activate.
            maxDouble = (GameGlobal.Doubles)sg.maxValue;
            gameMaxScore = sg.gameMaxScore;

            myDisplayName.text = sg.myDisplayName;
            opponentDisplayName.text = sg.opponentDisplayName;
            myScore = sg.myScore;
            opponentScore = sg.opponentScore;
            myScoreText.text = myScore.ToString();
            opponentScoreText.text = opponentScore.ToString();

            isFirstRound = sg.isFirstRound;

            cpuLevel = sg.cpuLevel;
            valueFirst = sg.valueFirst;
            valueLast = sg.valueLast;

            CreateTiles();
            // InitTiles activates the set's tiles first, because GameObject.Find only finds active
            // objects, and it refills tiles so each found tile can be moved into its saved list.
            InitTiles();

            foreach (SerializableTile t in sg.myTiles)
            {
                GameObject tile = GameObject.Find(t.name);
                if (tile != null)
                {
                    tile.transform.position = t.position;
                    tile.transform.rotation = Quaternion.Euler(t.rotation);
                    myTiles.Add(tile);
                    tiles.Remove(tile);
                }
            }
            foreach (SerializableTile t in sg.opponentTiles)
            {
                GameObject tile = GameObject.Find(t.name);
                if (tile != null)
                {
                    tile.transform.position = t.position;
                    tile.transform.rotation = Quaternion.Euler(t.rotation);
                    opponentTiles.Add(tile);
                    tiles.Remove(tile);
                }

            }

            foreach (SerializableTile t in sg.tableTiles)
            {
                GameObject tile = GameObject.Find(t.name);
                if (tile != null)
                {
                    tile.transform.position = t.position;
                    tile.transform.rotation = Quaternion.Euler(t.rotation);
                    tableTiles.Add(tile);
                    tiles.Remove(tile);
                }

            }

            // An empty saved boneyard means the deal was finished. Leftover local tiles leave
            // play, hidden as CleanBoneyard leaves them for the next deal, and the first-round
            // opening is skipped.
            if (sg.boneyardTiles.Count == 0)
            {
                foreach (GameObject t in tiles)
                    t.SetActive(false);

                isFirstRound = false;
                tiles.Clear();
            }
            else
            {

                foreach (SerializableTile t in sg.boneyardTiles)
                {
                    GameObject tile = GameObject.Find(t.name);
                    if (tile != null)
                    {
                        tile.transform.position = t.position;
                        tile.transform.rotation = Quaternion.Euler(t.rotation);
                    }
                }
            }

            // The center tile is looked up by its saved name. If nothing is found, centerTile
            // becomes null and the table counts as empty.
            centerTile = GameObject.Find(sg.centerTile);
            myTurn = true;
            status = GameStatus.PLAYING;
            canMove = true;
            // Play resumes as after the deal: the boneyard hidden, the menu closed, hands on.
            isPlaying = true;
            HideDrawTiles();
            ToggleMenu();
        }
        else
        {
            ShowDialogBox("no saved", OnClickNo);
        }
    }

    /// <summary>
    /// Closes the dialog and leaves status as it was.
    /// </summary>
    private void OnCloseCancel()
    {
        modalDialog.SetActive(false);
        isModal = false;
    }

    public void OnMenuPanel()
    {
        menuPanel.SetActive(true);
    }

    /// <summary>
    /// Closes the panel by telling its child SlideBehaviour to slide out.
    /// </summary>
    public void OnCloseMenu()
    {
        menuPanel.GetComponentInChildren<SlideBehaviour>().SlideOut();
    }

    /// <summary>
    /// Stores the choice under the PlayerPrefs key sound, which InitGame reads, and writes it to
    /// disk at once.
    /// </summary>
    public void OnSoundClick()
    {
        isSoundOn = soundToggle.isOn;
        PlayerPrefs.SetString("sound", isSoundOn ? "on" : "off");
        PlayerPrefs.Save();
    }
    /// <summary>
    /// Moves the grabbed tile from the boneyard to my hand. When the hand is full, the remaining
    /// boneyard tiles are locked.
    /// </summary>
    public void StartDrawingTile(GameObject tile)
    {
        myTiles.Add(tile);
        tiles.Remove(tile);

        if (myTiles.Count >= tilesPerPerson)
        {
            foreach (GameObject t in tiles)
            {
                t.GetComponent<VRTK_InteractableObject>().isGrabbable = false;
            }
        }
    }
    /// <summary>
    /// Plays the draw sound. A full hand ends my deal with DRAWING_SENT.
    /// </summary>
    public void EndDrawingTile(GameObject tile)
    {
        if (isSoundOn)
        {
            soundSource.PlayOneShot(drawClip);
        }

        if (myTiles.Count >= tilesPerPerson)
        {
            status = GameStatus.DRAWING_SENT;
        }
    }



    private void StartOld()
    {

    }

    /// <summary>
    /// Reads the audio source and, when the CPU flag is already set, plays the shuffle sound and
    /// sets INITIALIZING.
    /// </summary>
    private void AwakeOld()
    {
        soundSource = GetComponent<AudioSource>();

        if (isPlayingWithCPU)
        {
            CreateTiles();
            status = GameStatus.INITIALIZING;
        }
    }

    /// <summary>
    /// A mouse-driven state loop. It pauses while a dialog or the menu panel is open. It follows
    /// the same states as Update, with extra avatar colouring, and sends the state from
    /// DRAWING_SENT and START_ROUND_SENT through NextTurn. After the switch it drags with the mouse
    /// instead of using VRTK grabs.
    /// </summary>
    private void UpdateOld()
    {
        if (isModal || menuPanel.activeSelf)
        {
            return;
        }

        // A press or release only counts while at most one touch is active.
        bool touchDown = Input.touchCount <= 1 && Input.GetMouseButtonDown(0);

        bool touchUp = Input.touchCount <= 1 && Input.GetMouseButtonUp(0);

        switch (status)
        {
            case GameStatus.INITIALIZING:
                isStartRoundReceived = false;
                // The tile positions are shuffled here. SHUFFLING has no case in this loop, so the
                // state holds until CheckObjectsHaveStopped sets DRAWING.
                SwappingTiles();
                status = GameStatus.SHUFFLING;
                StartCoroutine(CheckObjectsHaveStopped());
                break;
            case GameStatus.DRAWING:
            case GameStatus.DRAWING_MORE:
                DrawingTiles();
                break;
            case GameStatus.DRAWING_CPU:
            case GameStatus.DRAWING_MORE_CPU:

                myAvatarBorder.color = Color.white;
                opponentAvatarBorder.color = Color.yellow;
                CPUDrawTile();
                break;
            case GameStatus.DRAWING_SENT:
            case GameStatus.START_ROUND_SENT:
                myAvatarBorder.color = Color.white;
                opponentAvatarBorder.color = Color.yellow;
                NextTurn();
                break;
            case GameStatus.CLEANING_BONEYARD:
                CleanBoneyard();
                break;

            case GameStatus.START_ROUND:
                StartRound();
                break;
            case GameStatus.MOVING:
                MovingTile(false);
                break;
            case GameStatus.WAITING_TURN:
                ChangeAvatarTurn();
                if (!CheckGameOver())
                {
                    if (isPlayingWithCPU)
                    {
                        CPUPlaying();
                    }
                    else
                    {
                        NextTurn();
                    }
                }
                break;
            case GameStatus.WIN:
                nextMyTurn = false;
                nextStatus = GameStatus.CLOSE;
                bool win = false;
                if (myScore > opponentScore)
                {
                    if (!isPlayingWithCPU)
                    {
                        win = true;
                    }

                    fireworks.gameObject.SetActive(true);


                    Image im = modalDialog.GetComponent<Image>();
                    im.color = new Color(im.color.r, im.color.g, im.color.b, 0);


                }
                if (!isPlayingWithCPU && !gameOver)
                {
                    FinishMatch(win);
                }
                if (win)
                {
                    ShowDialogBoxWin(winner + "\r\n" + finalScore, OnClickOKYes);
                }
                else
                {
                    ShowDialogBoxWithString(winner + "\r\n" + finalScore, OnClickOKYes);
                }
                break;
            case GameStatus.CANCEL:
                if (!isPlayingWithCPU)
                {
                    FinishMatch(false);
                }
                status = GameStatus.CLOSE;
                break;
            case GameStatus.CLOSE:
                if (completeSent)
                {
                    if (ChallengeManager.instance.CurrentStatus == ChallengeStatus.COMPLETE)
                    {
                        status = GameStatus.IDLE;
                        SceneManager.LoadScene("MenuScene");
                    }
                    else if (ChallengeManager.instance.CurrentStatus == ChallengeStatus.ERROR)
                    {

                        ShowDialogBox("Error Canceling, please try again later...", delegate
                        {
                            modalDialog.SetActive(false);
                            isModal = false;

                        });
                        status = GameStatus.IDLE;
                    }
                }
                else
                {
                    status = GameStatus.IDLE;
                    SceneManager.LoadScene("MenuScene");
                }
                break;
        }

        // With canMove set, a press starts a drag, each frame of the drag moves the tile, and the
        // release drops it through DropTile. Without canMove, my played tile animates.
        if (canMove)
        {

            if (isDragging)
            {
                if (touchUp)
                {
                    DropTile();
                }
                else
                {
                    DragTile();
                }
            }
            else
            {
                if (touchDown)
                {
                    StartDragging();
                }
            }
        }
        else if (moveTile)
        {
            MovingTile(true);
        }
    }

    /// <summary>
    /// Uses the same choice as CPUExpertMove for the opponentTiles hand, but shows no message or
    /// boneyard. It opens with the double with most companions or the best set tile, and otherwise
    /// plays CPUFindBestTile's pick. It passes when the boneyard is empty and draws in DRAW mode.
    /// </summary>
    private void AfterServerPlaying()
    {
        bool played = false;

        int doubleValue = -1;

        if (centerTile == null)
        {

            centerTile = GetDoubleWithHigherSet(opponentTiles, ref doubleValue);

            if (centerTile == null)
            {
                centerTile = GetTileWithHigherSet(opponentTiles);
            }

            GameObject t = centerTile;

            TileBehaviour tb = t.GetComponent<TileBehaviour>();

            t.transform.position = new Vector3(t.transform.position.x, tileHeight + tableHeight, t.transform.position.z);
            t.transform.rotation = Quaternion.Euler(0, 0, 0);

            t.GetComponent<Rigidbody>().isKinematic = true;
            t.GetComponent<Collider>().enabled = false;

            tableTiles.Add(t);
            opponentTiles.Remove(t);

            Vector3 tPos = new Vector3(0, tileHeight + tableHeight, 0);
            Vector3 tRot = new Vector3(-90, 0, 0);

            bool isNewDouble = tb.SideValue1 == tb.SideValue2;

            tRot.z = isNewDouble ? 0 : 90;

            valueFirst = tb.SideValue1;
            valueLast = tb.SideValue2;

            tileTargetPosition = tPos;
            tileTargetRotation = tRot;

            movingTile = t;
            played = true;
        }
        else
        {

            GameObject newTile = CPUFindBestTile(valueFirst, valueLast);

            if (newTile != null)
            {
                TileBehaviour tb = newTile.GetComponent<TileBehaviour>();

                if (tb.SideValue1 == valueFirst || tb.SideValue2 == valueFirst)
                {
                    newTile.transform.position = new Vector3(newTile.transform.position.x, tileHeight + tableHeight, newTile.transform.position.z);
                    newTile.transform.rotation = Quaternion.Euler(0, 0, 0);
                    newTile.GetComponent<Rigidbody>().isKinematic = true;
                    newTile.GetComponent<Collider>().enabled = false;

                    GetTargetTransform(-1, tb.SideValue1, tb.SideValue2, false);
                    valueFirst = tb.SideValue1 == valueFirst ? tb.SideValue2 : tb.SideValue1;
                    tableTiles.Insert(0, newTile);
                    opponentTiles.Remove(newTile);
                    movingTile = newTile;
                    played = true;

                }
                else if (tb.SideValue1 == valueLast || tb.SideValue2 == valueLast)
                {

                    newTile.transform.position = new Vector3(newTile.transform.position.x, tileHeight + tableHeight, newTile.transform.position.z);
                    newTile.transform.rotation = Quaternion.Euler(0, 0, 0);
                    newTile.GetComponent<Rigidbody>().isKinematic = true;
                    newTile.GetComponent<Collider>().enabled = false;

                    GetTargetTransform(tableTiles.Count, tb.SideValue1, tb.SideValue2, false);
                    valueLast = tb.SideValue1 == valueLast ? tb.SideValue2 : tb.SideValue1;
                    tableTiles.Add(newTile);
                    opponentTiles.Remove(newTile);
                    movingTile = newTile;
                    played = true;
                }
            }
        }

        if (!played)
        {
            if (tiles.Count == 0)
            {
                if (isSoundOn)
                {
                    soundSource.PlayOneShot(passClip);
                }
                ShowMessage("opponent passes", Color.yellow, valueFirst.ToString(), valueLast.ToString());
                status = GameStatus.IDLE;
                nextStatus = GameStatus.PLAYING;
                nextMyTurn = myTurn = true;
                ShowDialogBox("opponent passes dlg", OnClickOKYes);
            }
            else
            {
                if (gameMode == GameGlobal.GameModes.DRAW)
                {
                    status = GameStatus.DRAWING_MORE_CPU;
                }
            }
        }
        else
        {
            status = GameStatus.MOVING;
        }
    }

    /// <summary>
    /// Trims long names: "abcdefgh" with maxSize 5 becomes "abcd...", so the result is two
    /// characters longer than maxSize.
    /// </summary>
    private string GetShortName(string name, int maxSize)
    {
        if (name.Length <= maxSize)
        {
            return name;
        }
        else
        {
            return name.Substring(0, maxSize - 1) + "...";
        }
    }

    /// <summary>
    /// Alternates my border between orange (1, 0.64, 0) and yellow every half second until myTurn
    /// is false. The check runs once per half second, so the blinking can continue for up to one
    /// more step.
    /// </summary>
    IEnumerator BlinkOnTurn()
    {

        bool colorflag = true;
        while (myTurn)
        {

            if (colorflag)
            {
                myAvatarBorder.color = new Color(1f, 0.64f, 0f);
            }
            else
            {
                myAvatarBorder.color = Color.yellow;
            }
            colorflag = !colorflag;
            yield return new WaitForSeconds(0.5f);

        }

    }
}
