/*
 * Singleton that builds the friend list from GameServer and keeps flags that other code polls:
 * load errors, readiness, and the challenge outcome ChallengeManager reports. It also looks up
 * players by name and adds friends, answering through callbacks.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;

public class FriendManager : MonoBehaviour {
	public GameObject friendListObject;
	public GameObject friendPrefab;
	public List<GameUser> friends = new List<GameUser>();
	public bool ChallengeCreated = false;
	public string ChallengedPlayerId = "";
	public bool InviteCancelled = false;
	public bool errorLoading = false;
	public Image friendDefaultPicture;
	public static FriendManager instance;
	public string CancelReason = "";
	public bool FriendError;
	public bool isFriendsReady;
	void Awake(){
		instance = this;
	}

	public void GetFriends(){
		// Every refresh clears the challenge flags and reason, so a result from an earlier
		// challenge isn't seen again.
		CancelReason = "";
		ChallengeCreated = false;
		InviteCancelled = false;
		errorLoading = false;
		isFriendsReady = false;
		friends.Clear ();
		// Destroy is deferred to the end of the frame, so removing children by index while looping
		// doesn't skip any.
		for (int i = 0; i < friendListObject.transform.childCount; i++)
			Destroy (friendListObject.transform.GetChild (i).gameObject);
		List<GameServer.Player> players = GameServer.Instance.GetFriends (AccountController.Instance.uuId);
		// A null list sets errorLoading and is treated as empty, so no rows are built.
		errorLoading = players == null;
		foreach (GameServer.Player p in players ?? new List<GameServer.Player> ()) {
			friends.Add (new GameUser (p.id, "", p.displayName, null) { Coins = p.coins });
			FriendEntry entry = Instantiate (friendPrefab).GetComponent<FriendEntry> ();
			entry.transform.SetParent (friendListObject.transform, false);
			entry.displayName = p.displayName;
			entry.id = p.id;
			entry.coins = p.coins;
		}
		// Facebook accounts are not marked ready here, only other account types.
		if (AccountController.Instance.UserType != AccountController.UserTypes.Facebook) {
			isFriendsReady = true;
		}
	}
	/// <summary>
	/// Calls back with the player's id and name, or nulls when no other player has that name or e-mail.
	/// </summary>
	public void FindFriend(string userName, Action<string, string> findFriendCallback){
		GameServer.Player p = GameServer.Instance.FindPlayer (userName);
		// The local player is never offered as a friend; finding yourself gives nulls like an
		// unknown name.
		if (p != null && p.id != AccountController.Instance.uuId)
			findFriendCallback (p.id, p.displayName);
		else
			findFriendCallback (null, null);
	}
	public void AddFriend(string playerId, Action<bool> addFriendCallback){
		Debug.Log("pid"+playerId);
		addFriendCallback (GameServer.Instance.AddFriend (AccountController.Instance.uuId, playerId));
	}
}
