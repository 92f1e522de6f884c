/*
 * Runs the main menu scene. It restores a saved login or asks for one through AccountController,
 * opens and closes the menu's panels, and turns the player's choices into the static GameGlobal
 * settings that the game scene reads once SceneManager loads it. Network-bound steps such as
 * Facebook login, friend loading and quick-match or friend challenges run as coroutines that poll
 * flags on the manager singletons each frame until those flags flip. Login results arrive at
 * OnLoginComplete, which can run an action deferred by ShowLogin. A single stand-by panel, guarded
 * by the shared IsStandBy flag, shows timed or open-ended messages for these flows.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.SceneManagement;

public class MenuController : MonoBehaviour
{
    public GameObject optionsPanel;
    public GameObject practicePanel;
    public GameObject storePanel;
    public GameObject loginPanel;
    public GameObject friendsPanel;
    public GameObject findFriendPanel;
    public GameObject howToPlayPanel;
    public GameObject step1Panel;
    public GameObject step2Panel;
    public GameObject step3Panel;
    public GameObject menuPanel;
    public GameObject quickMatchPanel;
    public GameObject standByPanel;
    public GameObject guestLoginPanel;
    public GameObject emailLoginPanel;
    public GameObject registerPanel;
    public GameObject invitePanel;
    public GameObject spinner;
    public Toggle double6Draw, double6Block, double9Block;
    public Toggle score50, score100, score150, score2of3, score3of5, score4of7;
    public Text standByText;
    public Text coinsText;
    public Text myNameText;
    public Text oppenentNameText;
    public Text myCoinsText;
    public Text friendDisplayNameText;
    public Image friendPresence;
    public Image friendPicture;
    public Button claimButton;
    public Button userStatusButton;
    public Button loginCloseButton;
    public Button loginAsGuestButton;
    public Button loginWithEmailButton;
    public Button loginWithFacebookButton;
    public Button offlineButton;
    public Button addFriendButton;
    public InputField guestDisplayNameInput;
    public InputField registerDisplayNameInput;
    public InputField emailLoginInput;
    public InputField passwordLoginInput;
    public InputField emailRegisterInput;
    public InputField passwordRegisterInput;
    public InputField friendEmailInput;
    public Image userStatusIcon;
    public Image opponentAvatarIcon;
    public GameObject notificationCircle;
    /// <summary>
    /// Coins a quick match costs. The balance must be at least this before a search starts, and it
    /// becomes GameGlobal.BidAmount once a match is found.
    /// </summary>
    private const int _quickMatchEntry = 5;
    /// <summary>
    /// Quick matches use MaxScore 2 in ROUND mode, the same value the 2/3 toggle produces in
    /// SetOptions.
    /// </summary>
    private const int _quickMatchMaxScore = 2;
    /// <summary>
    /// Id of the player found by FriendFoundCallback. Empty means no one is selected, and
    /// OnAddFriend then sends nothing.
    /// </summary>
    private string friendPlayerId = "";
    /// <summary>
    /// How-to-play page shown, from 1 to 3; moving outside that range closes the guide.
    /// </summary>
    private int currentStep = 1;
    /// <summary>
    /// Action to run after the next successful login. ShowLogin sets it and OnLoginComplete clears
    /// it.
    /// </summary>
    private System.Action afterLoginCallback;
    /// <summary>
    /// Shared by every StartStandBy coroutine and the single stand-by panel; clearing it ends an
    /// open-ended stand-by.
    /// </summary>
    private bool IsStandBy;
    private bool quickMatchStarted;
    private bool quickMatchError;
    private bool matchResponseReceived;

    /// <summary>
    /// Order matters here: ChallengeManager gets the notification circle before login starts, and
    /// the ad callbacks are registered before the store can request a video. StoreController and
    /// FacebookManager are initialised last inside try, so an exception from either is logged
    /// instead of escaping Start; if StoreController throws, FacebookManager is not initialised
    /// here.
    /// </summary>
    void Start()
    {
        coinsText.text = "¢ " + CoinManager.Instance.Coins;
        ChallengeManager.instance.notificationCircle = notificationCircle;

        // A user who never logged in gets the login dialog; any other stored type goes to
        // StartAutoLogin.
        if (AccountController.Instance.UserType == AccountController.UserTypes.NotLogin)
        {
            StartLoginDialog();
        }
        else
        {
            StartCoroutine(StartAutoLogin());
        }

        storePanel.GetComponent<AdsBehaviour>().RegisterLoadCallbacks(OnRewaredVideo, OnRewaredVideoFailed);

        try
        {

            StoreController.Instance.Init();
            FacebookManager.Instance.Init();
        }
        catch (System.Exception ex)
        {
            Debug.LogError(ex.Message);
        }
    }

    /// <summary>
    /// Polls gsAvailable every half second, at most 10 times, so it gives up after about 5 seconds.
    /// If the service is still unavailable, no login is attempted and UserType keeps its stored
    /// value. Otherwise the stored credentials of the saved account type are replayed; an Offline
    /// type matches no branch and does nothing.
    /// </summary>
    IEnumerator StartAutoLogin()
    {
        int timeout = 0;
        while (!AccountController.Instance.gsAvailable && timeout < 10)
        {
            timeout++;
            yield return new WaitForSeconds(0.5f);
        }

        if (AccountController.Instance.gsAvailable)
        {
            if (AccountController.Instance.UserType == AccountController.UserTypes.Guest)
            {
                AccountController.Instance.LoginAsGuest(AccountController.Instance.UserName, OnLoginComplete);
            }
            else if (AccountController.Instance.UserType == AccountController.UserTypes.Email)
            {
                AccountController.Instance.LoginWithEmail(AccountController.Instance.UserId, AccountController.Instance.Password, OnLoginComplete);
            }
            else if(AccountController.Instance.UserType == AccountController.UserTypes.Facebook)
            {
                OnLoginWithFacebook();
            }
        }

    }

    /// <summary>
    /// CoinUpdated works as a one-shot flag: the label is rewritten once per change, and the flag
    /// is cleared so later frames skip the work.
    /// </summary>
    void Update()
    {
        if (CoinManager.Instance.CoinUpdated)
        {
            coinsText.text = "¢ : " + CoinManager.Instance.Coins;
            CoinManager.Instance.CoinUpdated = false;
        }
    }

    /// <summary>
    /// Stores the action for OnLoginComplete to run after a successful login, then opens the login
    /// panel with buttons that fit the current account.
    /// </summary>
    void ShowLogin(System.Action callback)
    {
        afterLoginCallback = callback;
        ChangeUserLogin();
    }

    /// <summary>
    /// A null user means no server reply and an error flag means a rejected login; both drop to
    /// Offline. afterLoginCallback runs only on success, and only once: it is cleared after it
    /// runs.
    /// </summary>
    void OnLoginComplete(UserAccount user)
    {
        if (user != null)
        {
            if (!user.error)
            {
                coinsText.text = "¢ " + CoinManager.Instance.Coins;
                ChallengeManager.instance.ShowNotification();
                if (afterLoginCallback != null)
                    afterLoginCallback();
                afterLoginCallback = null;
            }
            else
            {
                StartCoroutine(StartStandBy("Error logging in", 3));
                AccountController.Instance.UserType = AccountController.UserTypes.Offline;
            }
        }
        else
        {
            StartCoroutine(StartStandBy("Cannot connect to the internet", 3));
            AccountController.Instance.UserType = AccountController.UserTypes.Offline;
        }
        SetUserStatus();
        // The login panel closes whatever the result.
        loginPanel.SetActive(false);
    }

    /// <summary>
    /// Only NotLogin gives the grey "Offline" label; every other type, Offline included, gets the
    /// green icon and UserName as the button text.
    /// </summary>
    void SetUserStatus()
    {
        if (AccountController.Instance.UserType == AccountController.UserTypes.NotLogin)
        {
            userStatusIcon.color = Color.grey;
            userStatusButton.gameObject.GetComponentInChildren<Text>().text = "Offline";
        }
        else
        {
            userStatusIcon.color = Color.green;
            userStatusButton.gameObject.GetComponentInChildren<Text>().text = AccountController.Instance.UserName;
        }
    }

    /// <summary>
    /// A stored id beginning "Guest_" logs the same guest back in under its stored name; otherwise
    /// the player must first pick a display name in the guest panel.
    /// </summary>
    public void OnOpenLoginAsGuest()
    {
        if (AccountController.Instance.UserId.StartsWith("Guest_"))
            AccountController.Instance.LoginAsGuest(AccountController.Instance.UserName, OnLoginComplete);
        else
            guestLoginPanel.SetActive(true);
    }

    public void OnCloseCreateGuestLogin()
    {
        guestLoginPanel.SetActive(false);
    }

    public void OnCreateGuestLogin()
    {
        AccountController.Instance.LoginAsGuest(guestDisplayNameInput.text, OnLoginComplete);
        guestLoginPanel.SetActive(false);
    }

    /// <summary>
    /// A stored id containing "@" is taken as an email login, so its address and password prefill
    /// the form; anything else clears both fields.
    /// </summary>
    public void OnOpenLoginWithEmail()
    {
        if (AccountController.Instance.UserId.Contains("@"))
        {
            emailLoginInput.text = AccountController.Instance.UserId;
            passwordLoginInput.text = AccountController.Instance.Password;
        }
        else
        {
            emailLoginInput.text = "";
            passwordLoginInput.text = "";

        }
        emailLoginPanel.SetActive(true);
    }

    public void OnLoginWithEmail()
    {
        AccountController.Instance.LoginWithEmail(emailLoginInput.text, passwordLoginInput.text, OnLoginComplete);
        emailLoginPanel.SetActive(false);
    }


    public void OnCloseLoginWithEmail()
    {
        emailLoginPanel.SetActive(false);
    }

    public void OnOpenRegisterWithEmail()
    {
        registerPanel.SetActive(true);
        emailLoginPanel.SetActive(false);
    }

    public void OnCloseRegisterWithEmail()
    {
        registerPanel.SetActive(false);
    }

    /// <summary>
    /// The fourth argument is passed as an empty string, and the result arrives at OnLoginComplete
    /// like any other login.
    /// </summary>
    public void OnRegister()
    {
        AccountController.Instance.RegisterWithEmail(emailRegisterInput.text, passwordRegisterInput.text, registerDisplayNameInput.text, "", OnLoginComplete);
        registerPanel.SetActive(false);
    }

    /// <summary>
    /// Hides the login panel and shows "please wait" for 3 seconds while the FacebookLogin
    /// coroutine runs.
    /// </summary>
    public void OnLoginWithFacebook()
    {
        loginPanel.SetActive(false);
        StartCoroutine(StartStandBy("please wait", 3));
        StartCoroutine("FacebookLogin");
    }

    /// <summary>
    /// Waits for FacebookManager to initialise, then logs in. The second loop ends only when
    /// IsLoggedIn becomes true, so the error branch is reached only if FacebookManager sets
    /// IsLoggedIn together with IsLoggedInError. On success the Facebook access token is exchanged
    /// for a game account through AccountController.
    /// </summary>
    IEnumerator FacebookLogin()
    {
        while (!FacebookManager.Instance.IsInitialized)
            yield return null;

        FacebookManager.Instance.Login();

        while (!FacebookManager.Instance.IsLoggedIn)
            yield return null;

        if (FacebookManager.Instance.IsLoggedInError)
        {
            StartCoroutine(StartStandBy("Error logging in", 3));
        }
        else
        {
            AccountController.Instance.LoginWithFacebook(FacebookManager.Instance.GetAccessToken(), OnLoginComplete);
        }
    }

    public void OnCloseLogins()
    {
        loginPanel.SetActive(false);
    }

    public void StartLoginDialog()
    {
        if (AccountController.Instance.UserId == "" || AccountController.Instance.UserId.StartsWith("Guest_"))
        {
            loginAsGuestButton.interactable = true;
            loginWithEmailButton.interactable = true;
            loginWithFacebookButton.interactable = true;
        }
        else if (AccountController.Instance.UserId.Contains("@"))
        {
            loginAsGuestButton.interactable = false;
            loginWithEmailButton.interactable = true;
            loginWithFacebookButton.interactable = false;
        }
        else
        {
            loginAsGuestButton.interactable = false;
            loginWithEmailButton.interactable = false;
            loginWithFacebookButton.interactable = true;
        }
        loginPanel.SetActive(true);
    }

    /// <summary>
    /// Works like StartLoginDialog, but UserType decides first. A NotLogin user gets the UserId
    /// rules with the offline button disabled. A Guest may move to email or Facebook. Every other
    /// type has all three login buttons disabled and can only go offline. The close button is shown
    /// so the panel can be dismissed without logging in.
    /// </summary>
    public void ChangeUserLogin()
    {
        if (AccountController.Instance.UserType == AccountController.UserTypes.NotLogin)
        {
            offlineButton.interactable = false;
            if (AccountController.Instance.UserId == "" || AccountController.Instance.UserId.StartsWith("Guest_"))
            {
                loginAsGuestButton.interactable = true;
                loginWithEmailButton.interactable = true;
                loginWithFacebookButton.interactable = true;
            }
            else if (AccountController.Instance.UserId.Contains("@"))
            {
                loginAsGuestButton.interactable = false;
                loginWithEmailButton.interactable = true;
                loginWithFacebookButton.interactable = false;
            }
            else
            {
                loginAsGuestButton.interactable = false;
                loginWithEmailButton.interactable = false;
                loginWithFacebookButton.interactable = true;
            }
        }
        else if (AccountController.Instance.UserType == AccountController.UserTypes.Guest)
        {
            offlineButton.interactable = true;
            loginAsGuestButton.interactable = false;
            loginWithEmailButton.interactable = true;
            loginWithFacebookButton.interactable = true;
        }
        else
        {
            offlineButton.interactable = true;
            loginAsGuestButton.interactable = false;
            loginWithEmailButton.interactable = false;
            loginWithFacebookButton.interactable = false;
        }
        loginCloseButton.gameObject.SetActive(true);
        loginPanel.SetActive(true);
    }

    /// <summary>
    /// Any type other than NotLogin, Offline included, is logged off first, and the result is
    /// reported through OnSignOutCallback. The claim button and its animation are switched off for
    /// the offline player.
    /// </summary>
    public void OnPracticeOffline()
    {
        loginPanel.SetActive(false);

        if (AccountController.Instance.UserType != AccountController.UserTypes.NotLogin)
        {
            AccountController.Instance.LogOff(OnSignOutCallback);
        }

        claimButton.interactable = false;
        claimButton.GetComponent<Animator>().enabled = false;
        AccountController.Instance.UserType = AccountController.UserTypes.Offline;
        SetUserStatus();
    }

    /// <summary>
    /// Shows a translated message on the stand-by panel. With seconds above zero it waits that
    /// long, unless IsStandBy was cleared before the first end-of-frame; once the timed wait
    /// starts, clearing the flag does not cut it short. With zero or less it waits until
    /// StopStandBy or another caller clears IsStandBy. Overlapping stand-bys share the panel and
    /// the flag, so whichever finishes first hides the panel for all of them. The callback runs
    /// after the panel is hidden.
    /// </summary>
    IEnumerator StartStandBy(string message, int seconds, System.Action callback = null)
    {
        IsStandBy = true;
        standByText.text = LanguageManager.Instance.GetString(message);
        standByPanel.SetActive(true);

        yield return new WaitForEndOfFrame();

        if (seconds > 0)
        {
            if (IsStandBy)
                yield return new WaitForSeconds(seconds);
        }
        else
        {
            while (IsStandBy)
                yield return null;
        }

        standByPanel.SetActive(false);
        IsStandBy = false;

        if (callback != null)
            callback();
    }

    /// <summary>
    /// Ends an open-ended stand-by on its next frame; a timed one that is already waiting keeps
    /// running.
    /// </summary>
    void StopStandBy() {

        IsStandBy = false;
    }

    public void OnInviteSMSFriends()
    {
        invitePanel.SetActive(false);
        DeviceManager.Instance.SendInvite();
    }

    public void OnShowInviteFriends()
    {
        invitePanel.SetActive(true);
    }

    public void OnCloseInviteFriends()
    {
        invitePanel.SetActive(false);
    }

    /// <summary>
    /// Logs in to Facebook if needed, then opens the invite dialog; nothing is shown if login ends
    /// with an error.
    /// </summary>
    public void OnInviteFBFriends()
    {
        invitePanel.SetActive(false);
        StartCoroutine("ShowInviteFriends");
    }

    IEnumerator ShowInviteFriends()
    {
        while (!FacebookManager.Instance.IsInitialized)
            yield return null;

        FacebookManager.Instance.Login();

        while (!FacebookManager.Instance.IsLoggedIn)
            yield return null;

        if (!FacebookManager.Instance.IsLoggedInError)
        {
            FacebookManager.Instance.Invite();
        }
    }

    public void OnNotificationsClick()
    {
        ChallengeManager.instance.OpenChallenges();
    }

    /// <summary>
    /// Reads the options saved by SaveGameGlobalPrefs. When a key is missing it falls back to 6,
    /// 50, one player, BEGINNER, DRAW and ROUND.
    /// </summary>
    void LoadGameGlobalPrefs()
    {
        GameGlobal.MaxDouble = (GameGlobal.Doubles)PlayerPrefs.GetInt("MaxDouble", 6);
        GameGlobal.MaxScore = PlayerPrefs.GetInt("MaxScore", 50);
        GameGlobal.NumberOfPlayers = PlayerPrefs.GetInt("NumberOfPlayers", 1);
        // Only a stored 0 means BEGINNER; any other stored number means ADVANCE. This matches
        // SaveGameGlobalPrefs, which writes 0 for BEGINNER.
        GameGlobal.CPULevel = PlayerPrefs.GetInt("CPULevel", 0) == 0 ? GameGlobal.CPULevels.BEGINNER : GameGlobal.CPULevels.ADVANCE;
        // A stored 0 (written for DRAW) means DRAW, and any other value BLOCK.
        GameGlobal.GameMode = PlayerPrefs.GetInt("GameMode", 0) == 0 ? GameGlobal.GameModes.DRAW : GameGlobal.GameModes.BLOCK;
        // Uses the same 0/1 scheme as SaveGameGlobalPrefs: 0 is ROUND and anything else is POINT.
        GameGlobal.ScoreMode = PlayerPrefs.GetInt("ScoreMode", 0) == 0 ? GameGlobal.ScoreModes.ROUND : GameGlobal.ScoreModes.POINT;
    }

    /// <summary>
    /// Two-valued enums are stored as 0 or 1; MaxDouble is stored as its enum's integer value.
    /// </summary>
    void SaveGameGlobalPrefs()
    {
        PlayerPrefs.SetInt("MaxDouble", (int)GameGlobal.MaxDouble);
        PlayerPrefs.SetInt("MaxScore", GameGlobal.MaxScore);
        PlayerPrefs.SetInt("NumberOfPlayers", GameGlobal.NumberOfPlayers);
        PlayerPrefs.SetInt("CPULevel", GameGlobal.CPULevel == GameGlobal.CPULevels.BEGINNER ? 0 : 1);
        PlayerPrefs.SetInt("GameMode", GameGlobal.GameMode == GameGlobal.GameModes.DRAW ? 0 : 1);
        PlayerPrefs.SetInt("ScoreMode", GameGlobal.ScoreMode == GameGlobal.ScoreModes.ROUND ? 0 : 1);
    }


    public void OnLoadGameClick()
    {
        // The options the saved game was started with, saved when it started.
        LoadGameGlobalPrefs();
        GameGlobal.IsLoadGame = true;
        SceneManager.LoadScene("GameScene");
    }

    public void OnMenuClick()
    {
        menuPanel.SetActive(true);
    }

    /// <summary>
    /// Slides the menu out, then signs out only if a login type is set. A 1-second "signing out"
    /// message is followed by the result from OnSignOutCallback.
    /// </summary>
    public void OnSignOut()
    {
        OnCloseMenu();

        if (AccountController.Instance.UserType != AccountController.UserTypes.NotLogin)
        {
            StartCoroutine(StartStandBy("signing out", 1));
            AccountController.Instance.LogOff(OnSignOutCallback);
        }
    }

    /// <summary>
    /// On success the user drops to Offline and the status button is refreshed; on failure the
    /// account type is left unchanged.
    /// </summary>
    void OnSignOutCallback(bool success)
    {
        if (success)
        {
            StartCoroutine(StartStandBy("signed out", 1));
            AccountController.Instance.UserType = AccountController.UserTypes.Offline;
            SetUserStatus();
        }
        else
        {
            StartCoroutine(StartStandBy("sign out error", 1));
        }
    }

    public void OnExitClick()
    {
        menuPanel.SetActive(false);
        Application.Quit();
    }

    public void OnCloseMenu()
    {
        menuPanel.GetComponentInChildren<SlideBehaviour>().SlideOut();
    }

    /// <summary>
    /// Multiplayer labels show the coin stake next to each target, the same 5/10/15 amounts that
    /// SetOptions puts in BidAmount.
    /// </summary>
    void SetScoreToWin(bool isMultiplayer)
    {
        Text score50text, score100text, score150text, score2of3Text, score3of5Text, score4of7Text;
        score50text = score50.GetComponentInChildren<Text>();
        score100text = score100.GetComponentInChildren<Text>();
        score150text = score150.GetComponentInChildren<Text>();
        score2of3Text = score2of3.GetComponentInChildren<Text>();
        score3of5Text = score3of5.GetComponentInChildren<Text>();
        score4of7Text = score4of7.GetComponentInChildren<Text>();

        if (isMultiplayer)
        {
            score50text.text = "50 (¢5)";
            score100text.text = "100 (¢10)";
            score150text.text = "150 (¢15)";
            score2of3Text.text = "2/3 (¢5)";
            score3of5Text.text = "3/5 (¢10)";
            score4of7Text.text = "4/7 (¢15)";
        } else
        {
            score50text.text = "50";
            score100text.text = "100";
            score150text.text = "150";
            score2of3Text.text = "2/3";
            score3of5Text.text = "3/5";
            score4of7Text.text = "4/7";
        }
    }

    /// <summary>
    /// Turns the toggles into GameGlobal settings and saves them. Only the Draw toggle gives DRAW
    /// mode; both Block toggles give BLOCK, with six or nine as the highest double. The score chain
    /// takes the first toggle that is on and falls to 4 if none of the earlier five is on.
    /// </summary>
    void SetOptions()
    {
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
        GameGlobal.IsLoadGame = false;
        GameGlobal.IsPlayingWithTeams = GameGlobal.NumberOfPlayers == 4;
        GameGlobal.MaxScore = score50.isOn ? 50 : score100.isOn ? 100 : score150.isOn ? 150 : score2of3.isOn? 2 : score3of5.isOn ? 3 : 4;
        // Targets below 50 are round counts (2, 3 or 4), so they switch to ROUND; 50, 100 and 150
        // count points.
        GameGlobal.ScoreMode = GameGlobal.MaxScore < 50 ? GameGlobal.ScoreModes.ROUND : GameGlobal.ScoreModes.POINT;
        // Only games against other players carry a stake: 50 or 2/3 costs 5, 100 or 3/5 costs 10,
        // and 150 or 4/7 costs 15. Example: 3/5 on gives MaxScore 3, ROUND and BidAmount 10.
        if (GameGlobal.NumberOfPlayers > 1)
        {
            GameGlobal.BidAmount = score50.isOn ? 5 : score100.isOn ? 10 : score150.isOn ? 15 : score2of3.isOn ? 5 : score3of5.isOn ? 10 : 15;
        } else
        {
            GameGlobal.BidAmount = 0;
        }
        // Saved so the next LoadGameGlobalPrefs, including the one in OnLoadGameClick, restores
        // these choices.
        SaveGameGlobalPrefs();
        GameGlobal.IsInvitation = false;
    }

    /// <summary>
    /// Waits for the frame to end before asking FriendManager for friends, then polls
    /// isFriendsReady every frame. On success ShowFriends takes over and clears the "please wait"
    /// stand-by started by OnPlayClick.
    /// </summary>
    IEnumerator LoadingFriends()
    {
        yield return new WaitForEndOfFrame();
        FriendManager.instance.GetFriends();

        while (!FriendManager.instance.isFriendsReady)
        {
            yield return null;
        }

        yield return new WaitForEndOfFrame();

        if (FriendManager.instance.errorLoading)
        {
            StartCoroutine(StartStandBy("Error loading friends", 3));
        }
        else
        {
            ShowFriends();
        }

    }
    
    /// <summary>
    /// A successful add reloads the list through LoadingFriends, which reopens the friends panel.
    /// </summary>
    void AddFriendCallBack(bool result)
    {
        if (result)
        {
            StartCoroutine(StartStandBy("Friend added", 3));
            StartCoroutine(LoadingFriends());
        }
        else
        {
            StartCoroutine(StartStandBy("Adding friend failed", 3));
        }
    }

    /// <summary>
    /// Clears and closes the find form first; the request goes out only when FriendFoundCallback
    /// has stored an id.
    /// </summary>
    public void OnAddFriend()
    {
        friendEmailInput.text = "";
        friendDisplayNameText.text = "";
        findFriendPanel.SetActive(false);

        if (friendPlayerId != "")
            FriendManager.instance.AddFriend(friendPlayerId, AddFriendCallBack);
    }

    /// <summary>
    /// Resets the selection so Add stays disabled until a search succeeds.
    /// </summary>
    public void OnOpenFindFriend()
    {
        friendPlayerId = "";
        friendPicture.color = Color.grey;
        addFriendButton.interactable = false;
        findFriendPanel.SetActive(true);
    }

    public void OnCloseFindFriendClick()
    {

        friendEmailInput.text = "";
        friendDisplayNameText.text = "";
        findFriendPanel.SetActive(false);
    }

    /// <summary>
    /// Clears whatever stand-by is running, then opens the friends list. With an empty list it
    /// shows "no friends" for 4 seconds and afterwards opens the find-friend form. Otherwise
    /// WaitForChallenge waits for a challenge to be created or the invite to be cancelled.
    /// </summary>
    public void ShowFriends()
    {
        StopStandBy();
        friendsPanel.SetActive(true);
        if (FriendManager.instance.friends.Count <= 0)
        {
            StartCoroutine(StartStandBy("no friends", 4, () =>
            {
                friendPicture.color = Color.grey;
                addFriendButton.interactable = false;
                findFriendPanel.SetActive(true);
            }));
            return;
        }
        friendsPanel.SetActive(true);
        StartCoroutine(WaitForChallenge());
    }

    /// <summary>
    /// A null playerId means the search found no one; the stored id is cleared so Add stays
    /// disabled.
    /// </summary>
    public void FriendFoundCallback(string playerId, string displayName)
    {
        if (playerId != null)
        {
            friendDisplayNameText.text = displayName;
            friendPlayerId = playerId;
            addFriendButton.interactable = true;
            friendPicture.color = Color.white;
        }
        else
        {
            friendDisplayNameText.text = LanguageManager.Instance.GetString("Friend Not found");
            friendPlayerId = "";
            addFriendButton.interactable = false;
        }
    }

    public void OnFindFriend()
    {
        FriendManager.instance.FindFriend(friendEmailInput.text, FriendFoundCallback);
    }

    /// <summary>
    /// Polls FriendManager each frame. A created challenge loads the game scene. A cancel with a
    /// non-empty reason shows that reason, while OnCloseFriendsClick cancels with an empty reason
    /// so no message appears.
    /// </summary>
    IEnumerator WaitForChallenge()
    {
        while (!FriendManager.instance.ChallengeCreated && !FriendManager.instance.InviteCancelled)
        {
            yield return null;
        }

        friendsPanel.SetActive(false);
        if (FriendManager.instance.ChallengeCreated)
        {
            SceneManager.LoadScene("GameScene");
        }
        else if(FriendManager.instance.InviteCancelled && FriendManager.instance.CancelReason != "")
        {
            StartCoroutine(StartStandBy(FriendManager.instance.CancelReason, 3));
        }

    }

    /// <summary>
    /// 5 coins is the smallest stake SetOptions can set. Only email and Facebook accounts may play
    /// friends; the options start from the saved prefs, with two players and coin-priced labels.
    /// </summary>
    public void OnPlayWithFriendsClick()
    {
        if (CoinManager.Instance.Coins < 5)
        {
            StartCoroutine(StartStandBy("insufficient coins", 3));
            return;
        }

        if (AccountController.Instance.UserType == AccountController.UserTypes.Email
            || AccountController.Instance.UserType == AccountController.UserTypes.Facebook)
        {
            LoadGameGlobalPrefs();
            GameGlobal.NumberOfPlayers = 2;
            SetScoreToWin(true);
            OpenOptions();
        } else
        {
            loginPanel.SetActive(true);
            StartCoroutine(StartStandBy("only email and facebook", 4));
        }
    }
    public void OnBeginner()
    {
        GameGlobal.NumberOfPlayers = 1;
        GameGlobal.CPULevel = GameGlobal.CPULevels.BEGINNER;
        SetScoreToWin(false);
        OpenOptions();
    }

    public void OnAdvance()
    {
        GameGlobal.NumberOfPlayers = 1;
        GameGlobal.CPULevel = GameGlobal.CPULevels.ADVANCE;
        SetScoreToWin(false);
        OpenOptions();
    }

    /// <summary>
    /// Mirrors GameGlobal into the toggles. A MaxScore that matches none of the six values leaves
    /// every score toggle off, and SetOptions would then read 4. ScoreMode is recomputed with the
    /// same below-50 rule as in SetOptions.
    /// </summary>
    public void OpenOptions()
    {
        if (GameGlobal.GameMode == GameGlobal.GameModes.DRAW)
        {
            double6Draw.isOn = true;
            double6Block.isOn = false;
            double9Block.isOn = false;
        }
        else
        {
            if (GameGlobal.MaxDouble == GameGlobal.Doubles.Six)
            {
                double6Block.isOn = true;
                double6Draw.isOn = false;
                double9Block.isOn = false;
            }
            else
            {
                double9Block.isOn = true;
                double6Block.isOn = false;
                double6Draw.isOn = false;
            }
        }
        score50.isOn = GameGlobal.MaxScore == 50;
        score100.isOn = GameGlobal.MaxScore == 100;
        score150.isOn = GameGlobal.MaxScore == 150;
        score2of3.isOn = GameGlobal.MaxScore == 2;
        score3of5.isOn = GameGlobal.MaxScore == 3;
        score4of7.isOn = GameGlobal.MaxScore == 4;
        GameGlobal.ScoreMode = GameGlobal.MaxScore < 50 ? GameGlobal.ScoreModes.ROUND : GameGlobal.ScoreModes.POINT;
        optionsPanel.SetActive(true);
    }

    /// <summary>
    /// Always starts at step 1 so the step counter matches the visible page.
    /// </summary>
    public void OnHowToPlay()
    {
        howToPlayPanel.SetActive(true);
        step1Panel.SetActive(true);
        step2Panel.SetActive(false);
        step3Panel.SetActive(false);
        currentStep = 1;
    }

    /// <summary>
    /// Steps run from 1 to 3. A click past 3 closes the guide, and currentStep stays at 4 until
    /// OnHowToPlay resets it.
    /// </summary>
    public void OnNextClick()
    {
        currentStep++;

        if (currentStep == 2)
        {
            step1Panel.SetActive(false);
            step2Panel.SetActive(true);
            step3Panel.SetActive(false);
        }
        else if (currentStep == 3)
        {
            step1Panel.SetActive(false);
            step2Panel.SetActive(false);
            step3Panel.SetActive(true);
        }
        else
        {
            howToPlayPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Going back from step 1 makes currentStep 0, which closes the guide.
    /// </summary>
    public void OnPreviousClick()
    {
        currentStep--;

        if (currentStep == 1)
        {
            step1Panel.SetActive(true);
            step2Panel.SetActive(false);
            step3Panel.SetActive(false);
        } else if (currentStep == 2)
        {
            step1Panel.SetActive(false);
            step2Panel.SetActive(true);
            step3Panel.SetActive(false);
        } else
        {
            howToPlayPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Stops the search animation, then fixes the quick-match rules in GameGlobal.
    /// RegisterMatch(null, null) detaches the found and not-found handlers. Both quick-challenge
    /// flags are cleared before WaitForQuickChallenge starts polling and before
    /// CreateQuickChallenge is sent, so values left from an earlier attempt cannot end the wait at
    /// once.
    /// </summary>
    void OnMatchFound(string uid, string opponentId)
    {
        spinner.GetComponent<SpinnerBehaviour>().spinning = false;
        spinner.SetActive(false);
        Color temp = opponentAvatarIcon.color;
        temp.a = 255;
        opponentAvatarIcon.color = temp;

        GameGlobal.NumberOfPlayers = 2;
        GameGlobal.MaxScore = _quickMatchMaxScore;
        GameGlobal.MaxDouble = GameGlobal.Doubles.Six;
        GameGlobal.GameMode = GameGlobal.GameModes.DRAW;
        GameGlobal.IsLoadGame = false;
        GameGlobal.BidAmount = _quickMatchEntry;
        GameGlobal.GameType = GameGlobal.GameTypes.QUICK;
        GameGlobal.ScoreMode = GameGlobal.ScoreModes.ROUND;

        ChallengeManager.instance.RegisterMatch(null, null);
        ChallengeManager.instance.quickChallengeCreated = false;
        ChallengeManager.instance.quickChallengeCancel = false;

        StartCoroutine(WaitForQuickChallenge());

        ChallengeManager.instance.CreateQuickChallenge(opponentId, LanguageManager.Instance.GetString("opponent"));
    }

    /// <summary>
    /// Polls ChallengeManager each frame until the quick challenge is created or cancelled.
    /// Creation loads the game scene; cancellation shows a failure message.
    /// </summary>
    IEnumerator WaitForQuickChallenge()
    {
        while (!ChallengeManager.instance.quickChallengeCreated && !ChallengeManager.instance.quickChallengeCancel)
        {
            yield return null;
        }

        quickMatchPanel.SetActive(false);

        if (ChallengeManager.instance.quickChallengeCreated)
        {
            SceneManager.LoadScene("GameScene");
        }
        else
        {
            StartCoroutine(StartStandBy("Quick Match Failed to Start", 3));
        }
    }

    /// <summary>
    /// Tears down the search view the same way as OnMatchFound and detaches the match handlers.
    /// </summary>
    void OnMatchNotFound()
    {
        spinner.GetComponent<SpinnerBehaviour>().spinning = false;
        spinner.SetActive(false);
        Color temp = opponentAvatarIcon.color;
        temp.a = 255;
        opponentAvatarIcon.color = temp;
        quickMatchPanel.SetActive(false);
        StartCoroutine(StartStandBy("Match Not Found", 3));
        ChallengeManager.instance.RegisterMatch(null, null);
    }

    /// <summary>
    /// Only an error is handled here: it ends the search view and detaches the handlers. Without an
    /// error the wait continues for OnMatchFound or OnMatchNotFound.
    /// </summary>
    void OnQuickMatchChallenge(bool hasError)
    {
        Debug.Log("OnQuickMatchChallenge: Callback, hasError=" + hasError);
        matchResponseReceived = true;
        if (hasError)
        {
            spinner.GetComponent<SpinnerBehaviour>().spinning = false;
            spinner.SetActive(false);
            Color temp = opponentAvatarIcon.color;
            temp.a = 255;
            opponentAvatarIcon.color = temp;
            quickMatchPanel.SetActive(false);
            ChallengeManager.instance.RegisterMatch(null, null);
            StartCoroutine(StartStandBy("error receiving", 2));
        }
    }


    /// <summary>
    /// GameGlobal is filled before the search so a found match starts with the quick-match rules.
    /// </summary>
    void ShowQuickMatch()
    {
        // Example: with 4 coins and an entry cost of 5, the search is refused and the player is
        // told to buy coins.
        if (CoinManager.Instance.Coins < _quickMatchEntry)
        {
            StartCoroutine(StartStandBy("insufficient coins buy", 4));
            return;
        }
        myNameText.text = AccountController.Instance.UserName;
        oppenentNameText.text = "----";
        myCoinsText.text = "¢" + CoinManager.Instance.Coins;
        spinner.SetActive(true);
        spinner.GetComponent<SpinnerBehaviour>().spinning = true;
        quickMatchPanel.SetActive(true);
        quickMatchError = false;
        quickMatchStarted = false;

        // Handlers are registered before CreateFindQuickMatch sends the request, so a result can
        // reach OnMatchFound or OnMatchNotFound.
        ChallengeManager.instance.RegisterMatch(OnMatchFound, OnMatchNotFound);

        GameGlobal.BidAmount = _quickMatchEntry;
        GameGlobal.GameMode = GameGlobal.GameModes.DRAW;
        GameGlobal.GameType = GameGlobal.GameTypes.QUICK;
        GameGlobal.ScoreMode = GameGlobal.ScoreModes.ROUND;
        GameGlobal.MaxDouble = GameGlobal.Doubles.Six;
        GameGlobal.MaxScore = _quickMatchMaxScore;
        GameGlobal.NumberOfPlayers = 2;

        ChallengeManager.instance.CreateFindQuickMatch(OnQuickMatchChallenge);
    }

    /// <summary>
    /// A player who never logged in is sent through the login panel; ShowQuickMatch then runs from
    /// OnLoginComplete only if that login succeeds.
    /// </summary>
    public void OnQuickMatchClick()
    {
        if (AccountController.Instance.UserType == AccountController.UserTypes.NotLogin)
        {
            ShowLogin(ShowQuickMatch);
        }
        else
        {
            ShowQuickMatch();
        }
    }

    /// <summary>
    /// Closes the panel and asks ChallengeManager to stop the search.
    /// </summary>
    public void OnQuickMatchClose()
    {
        quickMatchPanel.SetActive(false);
        ChallengeManager.instance.CancelMatch();
    }

    public void OnCloseOptionsClick()
    {

        optionsPanel.SetActive(false);
    }

    public void OnCloseMultiplayerClick()
    {
        loginPanel.SetActive(false);
    }

    /// <summary>
    /// Marks the invite as cancelled with an empty reason, which ends WaitForChallenge without a
    /// message.
    /// </summary>
    public void OnCloseFriendsClick()
    {
        friendsPanel.SetActive(false);
        FriendManager.instance.CancelReason = "";
        FriendManager.instance.InviteCancelled = true;
    }

    /// <summary>
    /// Loads the saved options first so GameGlobal, which OpenOptions mirrors, holds the player's
    /// saved choices.
    /// </summary>
    public void OnPracticeClick()
    {
        LoadGameGlobalPrefs();

        practicePanel.SetActive(true);
    }

    public void OnClosePracticeClick()
    {
        practicePanel.SetActive(false);
    }

    /// <summary>
    /// Two-player games need the stake in coins and then go through the friends list; any other
    /// player count loads the game scene straight away. Example: choosing 150 with 12 coins gives
    /// BidAmount 15, so the game does not start.
    /// </summary>
    public void OnPlayClick()
    {
        SetOptions();
        if (GameGlobal.NumberOfPlayers == 2)
        {
            optionsPanel.SetActive(false);
            if (CoinManager.Instance.Coins < GameGlobal.BidAmount)
            {
                StartCoroutine(StartStandBy("insufficient win score", 4));
            }
            else
            {
                StartCoroutine(StartStandBy("please wait", 3));
                StartCoroutine(LoadingFriends());
            }

        }
        else
        {
            SceneManager.LoadScene("GameScene");
        }
    }

    /// <summary>
    /// The store needs a login. A NotLogin player sees "online required" and then the login panel,
    /// with ShowStore deferred until the login succeeds.
    /// </summary>
    public void OnStoreClick()
    {
        if (AccountController.Instance.UserType == AccountController.UserTypes.NotLogin)
        {
         StartCoroutine(StartStandBy("online required", 2));
            ShowLogin(ShowStore);
        }
        else
        {
            ShowStore();
        }
    }

    /// <summary>
    /// Stops the claim button animation when the store closes.
    /// </summary>
    public void OnCloseStoreClick()
    {
        claimButton.GetComponent<Animator>().enabled = false;
        storePanel.SetActive(false);
    }

    /// <summary>
    /// Each purchase is handed to StoreController, and the store panel closes straight after the
    /// request.
    /// </summary>
    public void Buy500Coins()
    {
        StoreController.Instance.Buy500Coins();
        storePanel.SetActive(false);
    }

    public void Buy2000Coins()
    {
        StoreController.Instance.Buy2000Coins();
        storePanel.SetActive(false);
    }

    public void Buy8000Coins()
    {
        StoreController.Instance.Buy8000Coins();
        storePanel.SetActive(false);
    }

    /// <summary>
    /// Runs either directly or from OnLoginComplete and checks the login type itself. Opening the
    /// store re-enables the claim button that ClaimRewardCoins and OnPracticeOffline disable.
    /// </summary>
    void ShowStore()
    {
        if (AccountController.Instance.UserType != AccountController.UserTypes.NotLogin)
        {
            claimButton.interactable = true;
            storePanel.SetActive(true);
        }
        else
        {
            StartCoroutine(StartStandBy("User need to be online", 3));
        }
    }

    public void OnRewaredVideoFailed()
    {
        StartCoroutine(StartStandBy("Ad Failed", 3));
    }

    /// <summary>
    /// Clears the stand-by flag set by ClaimRewardCoins. This hides the panel early only if it
    /// happens before that stand-by's first end-of-frame check.
    /// </summary>
    public void OnRewaredVideo()
    {

        IsStandBy = false;
    }

    /// <summary>
    /// Requests a rewarded video, disables claiming until the store is opened again, and shows
    /// "please wait" for 10 seconds. The coin label is written now from the current balance; later
    /// changes reach it through Update when CoinManager sets CoinUpdated.
    /// </summary>
    public void ClaimRewardCoins()
    {
        storePanel.GetComponent<AdsBehaviour>().RequestRewardedVideo();
        claimButton.interactable = false;
        storePanel.SetActive(false);
        StartCoroutine(StartStandBy("please wait", 10));
        coinsText.text = "¢ : " + CoinManager.Instance.Coins;

    }
}
