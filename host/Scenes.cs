// The start: the engine's part of loading the two scenes, made in code (scenes are not written).
using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VRTK;
using Object = UnityEngine.Object;

/// <summary>
/// Builds scenes wholly in code: helpers make named objects, fill script fields by reflection and
/// attach click listeners by method name, and the two builders combine them into each scene.
/// </summary>
public static class Scenes
{
    public static void Register()
    {
        // Program loads a scene by one of these names after Register has run.
        Engine.SceneBuilders["MenuScene"] = BuildMenuScene;
        Engine.SceneBuilders["GameScene"] = BuildGameScene;
    }

    private static GameObject Make(string name, Transform parent, bool active = true)
    {
        // A null parent leaves the object at the scene root.
        GameObject g = new GameObject(name);
        g.transform.SetParent(parent);
        // With false the object starts inactive, so GameObject.Find can't reach it or its children
        // until something activates it.
        g.SetActive(active);
        return g;
    }

    private static T Make<T>(string name, Transform parent) where T : Component, new()
    {
        return Make(name, parent).AddComponent<T>();
    }

    private static GameObject Prefab(string name, params Type[] components)
    {
        // Starts from the engine's prefab object of that name and adds each listed component type
        // to it.
        GameObject g = Engine.Prefab(name);
        foreach (Type t in components)
        {
            g.AddComponent(t);
        }
        return g;
    }

    // Every field of the script that is still empty points at a new object named after the field, with the
    // component that the field's type names; buttons and toggles get a label, as in the scene.
    private static void Wire(MonoBehaviour script, Transform parent, Dictionary<string, string> parents = null)
    {
        foreach (FieldInfo f in script.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            // Only fields Unity would serialize are filled: public ones, or private ones marked
            // SerializeField.
            bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField));
            // A field already holding a live Unity object is kept. Unity's bool test treats a
            // destroyed object as empty, so such a field is filled again. Fields of other types,
            // such as lists or numbers, are left alone.
            if (!serialized || (f.GetValue(script) is Object o && o) || !(f.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(f.FieldType)))
            {
                continue;
            }
            // A field listed in parents is made under the object held by the named field. That
            // field must already be filled when this one is reached, or Find returns null and its
            // transform throws.
            Transform p = parents != null && parents.TryGetValue(f.Name, out string parentName) ? Find(script, parentName).transform : parent;
            // Objects for fields ending in Panel or Dialog start inactive, as closed panels.
            GameObject g = Make(f.Name, p, !f.Name.EndsWith("Panel") && !f.Name.EndsWith("Dialog"));
            if (f.FieldType == typeof(GameObject))
            {
                f.SetValue(script, g);
                continue;
            }
            // Every GameObject already has a Transform, so a Transform field takes that one rather
            // than adding a second.
            Component c = f.FieldType == typeof(Transform) ? g.transform : g.AddComponent(f.FieldType);
            // Input fields are Selectables too but show their typed text, so only the other
            // selectables, such as buttons and toggles, get the name label that Look later drops.
            if (c is Selectable && !(c is InputField))
            {
                Make<Text>("Label", g.transform).text = f.Name;
            }
            f.SetValue(script, c);
        }
    }

    private static GameObject Find(MonoBehaviour script, string field)
    {
        object v = script.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(script);
        // A field holding a component yields that component's object.
        return v is Component c ? c.gameObject : (GameObject)v;
    }

    private static void OnClick(Button button, Object target, string method)
    {
        // Registers the method by name on the target, like a listener set in the scene.
        button.onClick.AddPersistentListener(target, method);
    }

    private static void Group(params Toggle[] toggles)
    {
        // The group sits on the first toggle's object, and every toggle, that one included, joins
        // it, so turning one on turns the others off.
        ToggleGroup group = toggles[0].gameObject.AddComponent<ToggleGroup>();
        foreach (Toggle t in toggles)
        {
            t.group = group;
        }
    }

    private static void BuildMenuScene()
    {
        // Both scenes tag their canvas so Look can find it by tag.
        GameObject canvas = Make("Canvas", null);
        canvas.tag = "Canvas";
        Make<EventSystem>("EventSystem", null).gameObject.AddComponent<SensitivityBehaviour>();
        Make<DeviceManager>("DeviceManager", null);
        Make<UserManager>("UserManager", null);

        ChallengeManager challenges = Make<ChallengeManager>("ChallengeManager", null);
        // The challenge window's fields are filled by hand here rather than by Wire.
        challenges.challengeWindow = Prefab("challengeWindow", typeof(ChallengePanelBehaviour));
        ChallengePanelBehaviour panel = challenges.challengeWindow.GetComponent<ChallengePanelBehaviour>();
        panel.runningListView = Make("runningListView", panel.transform);
        panel.inviteListView = Make("inviteListView", panel.transform);
        // Made inactive, as a closed wait panel.
        panel.waitPanel = Make("waitPanel", panel.transform, false);
        Make<Button>("closeButton", panel.transform).onClick.AddPersistentListener(panel, "Close");

        challenges.runningPrefab = Prefab("runningEntry", typeof(ChallengeRunEntry));
        ChallengeRunEntry run = challenges.runningPrefab.GetComponent<ChallengeRunEntry>();
        run.challengeLabel = Make<Text>("challengeLabel", run.transform);
        run.statusLabel = Make<Text>("statusLabel", run.transform);
        run.opponentPic = Make<Image>("opponentPic", run.transform);
        run.playButton = Make<Button>("playButton", run.transform);
        OnClick(run.playButton, run, "StartGame");

        // Invite entries get no script, only a name label and an accept button as children.
        challenges.invitePrefab = Prefab("inviteEntry");
        Make<Text>("challengerName", challenges.invitePrefab.transform);
        Make<Button>("acceptButton", challenges.invitePrefab.transform);

        FriendManager friends = Make<FriendManager>("FriendManager", null);
        friends.friendPrefab = Prefab("friendEntry", typeof(FriendEntry));
        FriendEntry entry = friends.friendPrefab.GetComponent<FriendEntry>();
        // Wire fills every empty serialized field of the entry, challengeButton among them, and
        // the next line gives that button its StartChallenge listener.
        Wire(entry, entry.transform);
        OnClick(entry.challengeButton, entry, "StartChallenge");
        friends.friendDefaultPicture = Make<Image>("friendDefaultPicture", null);
        friends.friendDefaultPicture.sprite = new Sprite { name = "defaultPicture" };

        MenuController menu = Make<MenuController>("MenuController", null);
        // Each field listed here is made under the panel named beside it rather than under the
        // canvas. For example step1Panel goes under howToPlayPanel, so it can be found only while
        // that panel is open. Each named panel must be filled before its children are reached in
        // the order GetFields returns the fields.
        Wire(menu, canvas.transform, new Dictionary<string, string>
        {
            { "step1Panel", "howToPlayPanel" }, { "step2Panel", "howToPlayPanel" }, { "step3Panel", "howToPlayPanel" },
            { "standByText", "standByPanel" }, { "spinner", "quickMatchPanel" }, { "myNameText", "quickMatchPanel" },
            { "oppenentNameText", "quickMatchPanel" }, { "myCoinsText", "quickMatchPanel" }, { "opponentAvatarIcon", "quickMatchPanel" },
            { "loginCloseButton", "loginPanel" }, { "loginAsGuestButton", "loginPanel" }, { "loginWithEmailButton", "loginPanel" },
            { "loginWithFacebookButton", "loginPanel" }, { "offlineButton", "loginPanel" }, { "guestDisplayNameInput", "guestLoginPanel" },
            { "registerDisplayNameInput", "registerPanel" }, { "emailRegisterInput", "registerPanel" }, { "passwordRegisterInput", "registerPanel" },
            { "emailLoginInput", "emailLoginPanel" }, { "passwordLoginInput", "emailLoginPanel" }, { "claimButton", "storePanel" },
            { "friendEmailInput", "findFriendPanel" }, { "friendDisplayNameText", "findFriendPanel" }, { "friendPresence", "findFriendPanel" },
            { "friendPicture", "findFriendPanel" }, { "addFriendButton", "findFriendPanel" }, { "double6Draw", "optionsPanel" },
            { "double6Block", "optionsPanel" }, { "double9Block", "optionsPanel" }, { "score50", "optionsPanel" }, { "score100", "optionsPanel" },
            { "score150", "optionsPanel" }, { "score2of3", "optionsPanel" }, { "score3of5", "optionsPanel" }, { "score4of7", "optionsPanel" }
        });
        // Added after Wire, because Wire adds only the one component that each field's type names.
        menu.storePanel.AddComponent<AdsBehaviour>();
        menu.spinner.AddComponent<SpinnerBehaviour>();
        menu.claimButton.gameObject.AddComponent<Animator>();
        Make<SlideBehaviour>("menuSlide", menu.menuPanel.transform).gameObject.AddComponent<Animator>();
        Make<Text>("count", menu.notificationCircle.transform);
        // The notification circle starts hidden, with its count label made under it.
        menu.notificationCircle.SetActive(false);
        friends.friendListObject = Make("friendListObject", menu.friendsPanel.transform);
        // Three rule toggles and six score toggles form two groups, so at most one is on in each.
        Group(menu.double6Draw, menu.double6Block, menu.double9Block);
        Group(menu.score50, menu.score100, menu.score150, menu.score2of3, menu.score3of5, menu.score4of7);
        // Only these eight buttons get click listeners in this method.
        OnClick(menu.loginAsGuestButton, menu, "OnOpenLoginAsGuest");
        OnClick(menu.loginWithEmailButton, menu, "OnOpenLoginWithEmail");
        OnClick(menu.loginWithFacebookButton, menu, "OnLoginWithFacebook");
        OnClick(menu.offlineButton, menu, "OnPracticeOffline");
        OnClick(menu.loginCloseButton, menu, "OnCloseLogins");
        OnClick(menu.userStatusButton, menu, "ChangeUserLogin");
        OnClick(menu.claimButton, menu, "ClaimRewardCoins");
        OnClick(menu.addFriendButton, menu, "OnAddFriend");
    }

    private static void BuildGameScene()
    {
        GameObject canvas = Make("Canvas", null);
        canvas.tag = "Canvas";
        GameLogic logic = Make<GameLogic>("GameLogicObject", null);
        logic.gameObject.AddComponent<AudioSource>();
        // tileObjets is private, so it is set through reflection. The same list is filled with
        // tiles further down, so GameLogic holds all of them.
        FieldInfo tilesField = typeof(GameLogic).GetField("tileObjets", BindingFlags.Instance | BindingFlags.NonPublic);
        List<GameObject> tiles = new List<GameObject>();
        tilesField.SetValue(logic, tiles);

        // The table: its near edge at z -0.3, my rack nearer still at z -0.45, the CPU's across at z 0.45.
        GameObject table = Make("tableObject", null);
        // Both tile holders are stretched twelvefold along X.
        Make("tileholder", table.transform).transform.localScale = new Vector3(12, 1, 1);
        Make("tileholderFront", table.transform).transform.localScale = new Vector3(12, 1, 1);
        Set(logic, "tableObject", table);
        // The table area runs from (-0.4, 0.75, -0.3) to (0.4, 0.75, 0.3), 0.8 wide and 0.6 deep.
        Set(logic, "bottomLeftPoint", Point("bottomLeftPoint", -0.4f, 0.75f, -0.3f));
        Set(logic, "topRightPoint", Point("topRightPoint", 0.4f, 0.75f, 0.3f));
        Set(logic, "tileHolderPosition", Point("tileHolderPosition", 0, 0.8f, -0.45f));
        Set(logic, "placeHolderPrefab", Prefab("placeHolder"));

        // 55 tiles named Tile_XY, first the 28 of the double-six set, laid face down in the middle of the table.
        List<string> names = new List<string>();
        // The first pass, max 6, adds every pair with x ≤ y ≤ 6, 28 names. The second, max 9, adds
        // only pairs with y above 6: 21 with x up to 6, then 3, 2 and 1 for x of 7, 8 and 9, which
        // gives 27 more. Pairs are written smaller number first, as Tile_07 or Tile_99.
        for (int max = 6; max <= 9; max += 3)
        {
            for (int x = 0; x <= max; x++)
            {
                for (int y = x; y <= max; y++)
                {
                    if (max == 6 || y > 6)
                    {
                        names.Add("Tile_" + x + y);
                    }
                }
            }
        }
        for (int i = 0; i < names.Count; i++)
        {
            GameObject t = Make(names[i], null);
            // Eleven tiles per row in five rows. Index 12 is column 1, row 1, at x -0.24 and z
            // -0.08. The grid spans x -0.3 to 0.3 and z -0.15 to 0.13, inside the table area.
            t.transform.position = new Vector3(-0.3f + (i % 11) * 0.06f, 0.76f, -0.15f + (i / 11) * 0.07f);
            t.transform.rotation = Quaternion.Euler(90, 0, 0);
            t.AddComponent<TileBehaviour>();
            t.AddComponent<VRTK_InteractableObject>();
            // The collider is 0.028 by 0.056 by 0.01, a tile twice as long as it is wide.
            t.AddComponent<BoxCollider>().size = new Vector3(0.028f, 0.056f, 0.01f);
            t.AddComponent<Rigidbody>();
            Make("face1", t.transform);
            Make("face2", t.transform);
            tiles.Add(t);
        }

        // The two controllers: each grabs, points and raises its buttons; hands and pointers take turns.
        foreach (string side in new[] { "left", "right" })
        {
            // Each side gets the same set of components and differs only in the hand its events
            // report.
            GameObject controller = Make(side + "HandPointer", null);
            controller.AddComponent<VRTK_Pointer>();
            // Each side's touch colliders go in its own child container.
            controller.AddComponent<VRTK_InteractTouch>().customColliderContainer = Make(side + "Colliders", controller.transform);
            controller.AddComponent<VRTK_InteractGrab>();
            // Program's Controller finds controllers by this hand value: grab, release and trigger
            // use the right, menu the left.
            controller.AddComponent<VRTK_ControllerEvents>().hand = side == "left" ? SDK_BaseController.ControllerHand.Left : SDK_BaseController.ControllerHand.Right;
            ControllerEvents events = controller.AddComponent<ControllerEvents>();
            Set(events, "movableHand", Make(side + "MovableHand", controller.transform));
            Set(events, "staticHand", Make(side + "StaticHand", controller.transform));
            // Fills GameLogic's leftHandPointer or rightHandPointer.
            Set(logic, side + "HandPointer", controller.GetComponent<VRTK_Pointer>());
        }

        // Made and set before Wire, so Wire leaves menuObject as it is and can place the menu
        // toggles under it; starting inactive, it hides them.
        GameObject menuObject = Make("menuObject", canvas.transform, false);
        Set(logic, "menuObject", menuObject);
        // The listed fields go under menuObject or modalDialog. modalDialog ends in Dialog and so
        // starts inactive, and it must be filled before its children are reached.
        Wire(logic, canvas.transform, new Dictionary<string, string>
        {
            { "double6Draw", "menuObject" }, { "double6Block", "menuObject" }, { "double9Block", "menuObject" },
            { "score50", "menuObject" }, { "score100", "menuObject" }, { "score150", "menuObject" },
            { "score2of3", "menuObject" }, { "score3of5", "menuObject" }, { "score4of7", "menuObject" },
            { "beginnerToggle", "menuObject" }, { "advancedToggle", "menuObject" }, { "soundToggle", "menuObject" },
            { "modalText", "modalDialog" }, { "okButton", "modalDialog" }, { "yesButton", "modalDialog" },
            { "noButton", "modalDialog" }, { "cancelButton", "modalDialog" }
        });
        Group(logic.double6Draw, logic.double6Block, logic.double9Block);
        Group(logic.score50, logic.score100, logic.score150, logic.score2of3, logic.score3of5, logic.score4of7);
        Group(logic.beginnerToggle, logic.advancedToggle);
        // Defaults are set after grouping: double-six block, a score of 100, beginner level and
        // sound on.
        logic.double6Block.isOn = true;
        logic.score100.isOn = true;
        logic.beginnerToggle.isOn = true;
        logic.soundToggle.isOn = true;
        logic.myDisplayName.text = "You";
        logic.opponentDisplayName.text = "CPU";
        // Tagged MainCamera so that Camera.main finds it.
        logic.frontCamera.gameObject.tag = "MainCamera";
        logic.menuPanel.SetActive(false);
        Make<SlideBehaviour>("menuSlide", logic.menuPanel.transform).gameObject.AddComponent<Animator>();
        logic.progressBar.AddComponent<Image>();
        logic.progressBar.AddComponent<ProgressBarBehaviour>();
    }

    private static Transform Point(string name, float x, float y, float z)
    {
        // A root object placed at a world position and read through its transform.
        Transform t = Make(name, null).transform;
        t.position = new Vector3(x, y, z);
        return t;
    }

    private static void Set(object script, string field, object value)
    {
        // Reaches fields of any access; a name not found on that type makes GetField return null
        // and this line throw.
        script.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(script, value);
    }
}
