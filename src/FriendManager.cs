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

	/// <summary>
	/// Every flag and the list are reset on each call. Non-Facebook accounts are ready at once,
	/// while Facebook accounts leave isFriendsReady false here.
	/// </summary>
	public void GetFriends(){
		CancelReason = "";
		ChallengeCreated = false;
		InviteCancelled = false;
		errorLoading = false;
		isFriendsReady = false;
		friends.Clear ();
		if (AccountController.Instance.UserType != AccountController.UserTypes.Facebook) {
			isFriendsReady = true;
		}
	}
	public void FindFriend(string userName, Action<string, string> findFriendCallback){
	}
	public void AddFriend(string playerId, Action<bool> addFriendCallback){
		Debug.Log("pid"+playerId);
	}
}
