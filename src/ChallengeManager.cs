/*
 * Keeps a scene-wide singleton that drives two-player challenges against GameServer: it sends
 * creates, accepts, turns and endings as synchronous calls and records the result in
 * CurrentStatus. Pushed server messages arrive in OnServerMessage, which passes each one to the
 * callback another component registered for it or refreshes the invite badge. The challenge dialog
 * comes from OpenChallenges, which copies the dialog's list containers into runningList and
 * inviteList. The invite and running lists are filled into those containers, so OpenChallenges has
 * to run first. AcceptChallenge also uses that dialog's wait panel.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using System.Collections.Generic;
public class ChallengeManager : MonoBehaviour {
	/// <summary>
	/// Set in Awake, so the most recently awakened manager is the one every static caller reaches.
	/// </summary>
	public static ChallengeManager instance;
	public GameObject challengeWindow;
	private GameObject challengeDialog;
	/// <summary>
	/// Rows made by GetRunningChallenges; every refresh destroys and clears them before rebuilding,
	/// so rows never pile up.
	/// </summary>
	public List<GameObject> runningGames = new List<GameObject>();
	public List<GameObject>gameInvites = new List<GameObject>();
	/// <summary>
	/// runningList and inviteList are overwritten by OpenChallenges with the containers of each new
	/// dialog.
	/// </summary>
	public GameObject runningList, runningPrefab,notificationCircle;
	public GameObject inviteList, invitePrefab;
	public string CurrentChallengeId = "";
	public ChallengeStatus CurrentStatus;
	public GameUser CurrentOpponent;
	public SerializableGameData gameData;
	private bool started = true;
	private string messageId = "";
	/// <summary>
	/// Number of ISSUED challenges at the last ShowChallengeInvitesCount; it is fetched again each
	/// time, never incremented.
	/// </summary>
	private int newNotifications = 0;
	private Action matchNotFoundCallback;
	private Action<string, string> matchFoundCallback;
	private bool quickMatchJoin;
	private Action rollbackTurnCallback;
	private Action<string, GameUser> playStartCallback;
	private Action<string> declineCallback;
	private Action<string, SerializableGameData> completeCallback;
	private Action<string, string> challengeStartedCallback;
	private Action<string, SerializableGameData> turnTakenCallback;
	public bool quickChallengeCreated = false;
	public bool quickChallengeCancel = false;
	private bool cancelOne = false;
	public bool isChallengesOpen = false;
	private void Awake()
	{
		instance = this;
		// MessageListener is assigned here, not added to, so this manager becomes the handler
		// GameServer reports to.
		RegisterListeners ();
	}
	public void ResetNotifications(){
		newNotifications = 0;
		// The null check lets this run in scenes where no badge is wired; the first Text under the
		// badge holds the count.
		if (notificationCircle != null) {
			notificationCircle.GetComponentInChildren<Text> ().text = "0";
			notificationCircle.SetActive (false);
		}
	}
	public void ShowNotification(){
		// With 3 pending invites the badge is shown with "3"; with 0 or less it goes through
		// ResetNotifications and is hidden.
		if (newNotifications > 0) {
			if (notificationCircle != null) {
				notificationCircle.SetActive (true);
				notificationCircle.GetComponentInChildren<Text> ().text = newNotifications.ToString ();
			}
		} else {
			ResetNotifications ();
		}
	}
	private void RegisterListeners(){
		GameServer.Instance.MessageListener = OnServerMessage;
	}
	/// <summary>
	/// Routes a message the server pushes to the callback registered for it, or to the invite count.
	/// </summary>
	private void OnServerMessage(GameServer.Message msg){
		// Message types not listed here are ignored, and a message whose callback is unregistered
		// is dropped.
		switch (msg.type) {
		case "MatchFound":
			if (matchFoundCallback != null)
				matchFoundCallback (msg.playerId, msg.opponentId);
			break;
		case "MatchNotFound":
			if (matchNotFoundCallback != null)
				matchNotFoundCallback ();
			break;
		case "ChallengeIssued":
			// An issued challenge does not bump the count; the full ISSUED list is queried again.
			ShowChallengeInvitesCount ();
			break;
		case "ChallengeStarted":
			if (challengeStartedCallback != null)
				challengeStartedCallback (msg.challengeId, msg.opponentId);
			break;
		case "ChallengeTurnTaken":
			if (turnTakenCallback != null)
				turnTakenCallback (msg.challengeId, GetGameData (msg.challengeId));
			break;
		case "ChallengeWon":
		// Won and Lost share completeCallback, which gets only the id and data, not which of the
		// two it was.
		case "ChallengeLost":
			if (completeCallback != null)
				completeCallback (msg.challengeId, GetGameData (msg.challengeId));
			break;
		case "ChallengeDeclined":
			if (declineCallback != null)
				declineCallback (msg.challengeId);
			break;
		}
	}
	/// <summary>
	/// The game data last sent for the challenge, or null when none was.
	/// </summary>
	private SerializableGameData GetGameData(string challengeId){
		GameServer.Challenge c = GameServer.Instance.GetChallenge (challengeId);
		// No challenge, or one with an empty gameData string, gives null; otherwise the stored
		// JSON is parsed.
		return c == null || string.IsNullOrEmpty (c.gameData) ? null : JsonUtility.FromJson<SerializableGameData> (c.gameData);
	}
	public void RegisterMatch(Action<string, string> callbackFound, Action callbackNotFound){
		// Only one pair is held; a later RegisterMatch replaces the earlier callbacks.
		this.matchFoundCallback = callbackFound;
		this.matchNotFoundCallback = callbackNotFound;
	}
	public void CreateFindQuickMatch(Action<bool> OnComplete){
		quickChallengeCreated = false;
		quickChallengeCancel = false;
		quickMatchJoin = false;
		bool asked = GameServer.Instance.FindMatch (AccountController.Instance.uuId);
		// OnComplete gets true when FindMatch returned false and false when the request went out;
		// the match result arrives later as MatchFound or MatchNotFound.
		OnComplete (!asked);
	}
	public void CancelMatch(){
		GameServer.Instance.CancelMatch (AccountController.Instance.uuId);
	}
	public void RegisterRollbackTurn(Action callback){
		// Each Register method keeps one callback and replaces the previous one; passing null
		// unregisters it.
		this.rollbackTurnCallback = callback;
	}
	public void RegisterPlayStart(Action<string, GameUser> callback){
		this.playStartCallback = callback;
	}
	public void RegisterDecline(Action<string> callback){
		this.declineCallback = callback;
	}
	public void RegisterComplete(Action<string, SerializableGameData> callback){
		this.completeCallback = callback;
	}
	public void RegisterChallengeStarted(Action<string, string> callback){
		this.challengeStartedCallback = callback;
	}
	public void RegisterTurnTaken(Action<string, SerializableGameData> callback){
		if (callback == null) {
			Debug.Log ("RegisterTurnTaken is null");
		}
		this.turnTakenCallback = callback;
	}
	public void CreateQuickChallenge(string id, string displayName){
		quickChallengeCreated = false;
		// CreateChallenge returns null on success, so quickChallengeCreated is true only when no
		// reason came back, and quickChallengeCancel is its opposite.
		quickChallengeCreated = CreateChallenge (id, "", displayName, null) == null;
		quickChallengeCancel = !quickChallengeCreated;
	}
	public void ChallengeUser(string id, string facebookId, string displayName, Texture2D picture, bool isOnline){
		// The outcome is reported through FriendManager's flags rather than returned;
		// FriendManager.GetFriends clears them again.
		string reason = CreateChallenge (id, facebookId, displayName, picture);
		if (reason == null) {
			FriendManager.instance.ChallengedPlayerId = id;
			FriendManager.instance.ChallengeCreated = true;
		} else {
			FriendManager.instance.CancelReason = reason;
			FriendManager.instance.InviteCancelled = true;
		}
	}
	/// <summary>
	/// Challenges the player with GameGlobal's options and stake; null when made, else the server's reason.
	/// </summary>
	private string CreateChallenge(string id, string facebookId, string displayName, Texture2D picture){
		string reason;
		// Mode, stake, score limit and double size are read from GameGlobal at this moment, so
		// they must be set first; MaxDouble Nine is sent as 9.
		GameServer.Challenge c = GameServer.Instance.CreateChallenge (AccountController.Instance.uuId, id, (int)GameGlobal.MaxDouble, GameGlobal.MaxScore, (int)GameGlobal.GameMode, GameGlobal.BidAmount, out reason);
		if (c != null) {
			// On failure CurrentChallengeId and CurrentOpponent keep their earlier values.
			CurrentChallengeId = c.id;
			CurrentOpponent = new GameUser (id, facebookId, displayName, picture);
		}
		return reason;
	}
	public void AcceptChallenge(string challengeId, string id, string facebookId, string displayName, string nextPlayer, Texture2D picture, int maxScore, int maxDouble, GameGlobal.GameModes gameMode, int bid){
		// Needs the dialog created by OpenChallenges; the wait panel stays up until Play closes
		// the dialog.
		challengeDialog.GetComponent<ChallengePanelBehaviour> ().waitPanel.SetActive (true);
		if (GameServer.Instance.AcceptChallenge (challengeId, AccountController.Instance.uuId)) {
			// Mode and bid come from the invite here; maxDouble and maxScore go on to Play, which
			// applies them only when it loads the scene.
			GameGlobal.GameMode = gameMode;
			GameGlobal.BidAmount = bid;
			Play (GetGameData (challengeId), challengeId, id, facebookId, displayName, picture, maxDouble, maxScore);
		} else {
			// Hides the wait panel again so the invite list can be used after a refused accept.
			challengeDialog.GetComponent<ChallengePanelBehaviour> ().waitPanel.SetActive (false);
			Debug.Log ("Challenge not accepted: " + challengeId);
		}
	}
	public void Play(SerializableGameData sg, string challengeId, string id, string facebookId, string displayName, Texture2D picture, int maxDouble, int maxScore){
		quickChallengeCreated = false;
		quickChallengeCancel = false;
		// Closing destroys the dialog and re-counts pending invites before the game starts.
		CloseChallenges ();
		GameUser gu = new GameUser (
			id,
			facebookId,
			displayName,
			picture
		);
		// Status and game data are set before the branch, so both paths see them.
		CurrentStatus = ChallengeStatus.TURNTAKEN;
		this.gameData = sg;
		// Outside GameScene the opponent, limits, player count and id are stored and the scene is
		// loaded; inside it, only playStartCallback is told, and GameGlobal and CurrentChallengeId
		// stay as they were.
		if (SceneManager.GetActiveScene ().name != "GameScene") {
			CurrentOpponent = gu;
			// The int is cast directly: 6 gives Doubles.Six and 9 gives Doubles.Nine.
			GameGlobal.MaxDouble = (GameGlobal.Doubles)maxDouble;
			GameGlobal.MaxScore = maxScore;
			GameGlobal.NumberOfPlayers = 2;
			CurrentChallengeId = challengeId;

			SceneManager.LoadScene ("GameScene");
		} else {
			if (playStartCallback != null) {
				playStartCallback (challengeId, gu);
			} else {
				Debug.Log ("No play start callback");
			}
		}
	}
	public void NextTurn(SerializableGameData sg, string challengeId){
		// The board state goes up as JSON; a refused turn leaves CurrentStatus at ERROR for
		// callers to check.
		bool taken = GameServer.Instance.TakeTurn (challengeId, AccountController.Instance.uuId, JsonUtility.ToJson (sg));
		CurrentStatus = taken ? ChallengeStatus.TURNTAKEN : ChallengeStatus.ERROR;
	}
	public void WithdrawChallenge(string challengeId){
		bool withdrawn = GameServer.Instance.WithdrawChallenge (challengeId, AccountController.Instance.uuId);
		CurrentStatus = withdrawn ? ChallengeStatus.COMPLETE : ChallengeStatus.ERROR;
	}
	public void CompleteChallenge(SerializableGameData sg, string challengeId, string winner){
		// Completing and cancelling make the same server call through EndChallenge; only the
		// caller's winner argument differs.
		EndChallenge (sg, challengeId, winner);
	}
	public void CancelChallenge(SerializableGameData sg, string challengeId, string winner){
		EndChallenge (sg, challengeId, winner);
	}
	private void EndChallenge(SerializableGameData sg, string challengeId, string winner){
		bool ended = GameServer.Instance.EndChallenge (challengeId, AccountController.Instance.uuId, winner, JsonUtility.ToJson (sg));
		// COMPLETE when the server accepted the ending, otherwise ERROR.
		CurrentStatus = ended ? ChallengeStatus.COMPLETE : ChallengeStatus.ERROR;
	}
	public void OpenChallenges(){
		challengeDialog = Instantiate (challengeWindow);
		// The dialog goes under the object tagged Canvas, and false keeps its prefab layout; its
		// panel fills the lists in its own Start, after the containers below are copied.
		challengeDialog.transform.SetParent (GameObject.FindGameObjectWithTag ("Canvas").transform, false);
		ChallengePanelBehaviour b = challengeDialog.GetComponent<ChallengePanelBehaviour> ();
		runningList = b.runningListView;
		inviteList = b.inviteListView;
		isChallengesOpen = true;
	}
	public void CloseChallenges(){
		// Destroy takes effect at the end of the frame, so the dialog can still exist during the
		// rest of this frame.
		isChallengesOpen = false;
		if (challengeDialog != null)
			Destroy (challengeDialog);
		ShowChallengeInvitesCount ();
	}
	public void ShowChallengeInvitesCount(){
		newNotifications = GameServer.Instance.ListChallenges (AccountController.Instance.uuId, "ISSUED").Count;
		ShowNotification ();
	}
	public void GetChallengeInvites(){
		// Old invite rows are destroyed first, so refreshing twice doesn't show duplicates.
		for (int i = 0; i < gameInvites.Count; i++)
			Destroy (gameInvites [i]);
		gameInvites.Clear ();
		foreach (GameServer.Challenge c in GameServer.Instance.ListChallenges (AccountController.Instance.uuId, "ISSUED")) {
			string challenger = GameServer.Instance.GetPlayer (c.challengerId).displayName;
			GameObject row = Instantiate (invitePrefab);
			row.transform.SetParent (inviteList.transform, false);
			row.GetComponentInChildren<Text> ().text = challenger;
			// Each row's click handler holds its own challenge and challenger name, and accepts
			// with an empty Facebook id and no picture.
			row.GetComponentInChildren<Button> ().onClick.AddListener (() => AcceptChallenge (c.id, c.challengerId, "", challenger, c.nextPlayer, null, c.maxScore, c.maxDouble, (GameGlobal.GameModes)c.gameMode, c.bid));
			gameInvites.Add (row);
		}
	}
	public void GetRunningChallenges(){
		for (int i = 0; i < runningGames.Count; i++)
			Destroy (runningGames [i]);
		runningGames.Clear ();
		foreach (GameServer.Challenge c in GameServer.Instance.ListChallenges (AccountController.Instance.uuId, "RUNNING")) {
			GameObject row = Instantiate (runningPrefab);
			row.transform.SetParent (runningList.transform, false);
			ChallengeRunEntry entry = row.GetComponent<ChallengeRunEntry> ();
			entry.challengeId = c.id;
			entry.turnStatus = c.nextPlayer;
			entry.gameData = GetGameData (c.id);
			entry.maxDouble = c.maxDouble;
			entry.maxScore = c.maxScore;
			// Challenger is always added first and challenged second, and ChallengeRunEntry's
			// label reads names at index 0 and 1; facebookIds gets an empty entry per player so
			// the three lists stay index-aligned.
			foreach (string playerId in new [] { c.challengerId, c.challengedId }) {
				entry.playerIds.Add (playerId);
				entry.playerNames.Add (GameServer.Instance.GetPlayer (playerId).displayName);
				entry.facebookIds.Add ("");
			}
			runningGames.Add (row);
		}
	}
}
