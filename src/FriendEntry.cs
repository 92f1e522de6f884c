/*
 * One friend-list row: shows name and online state, uses the default picture when there is no
 * Facebook id, and starts a challenge against that friend.
 */
using UnityEngine;
using UnityEngine.UI;
public class FriendEntry : MonoBehaviour {

	public string displayName, id, facebookId;
	public Text messageText;
	public Text displayNameText;
	public Image profilePicture;
	public bool isOnline = false;
	public Image onlinePresence;
	public int coins = 0;
	public Button challengeButton;

	Texture2D Picture;

	// Use this for initialization
	void Start () {
		UpdateFriend ();
	}
	public void UpdateFriend(){
		displayNameText.text = displayName;
		// Green marks an online friend, gray an offline one.
		onlinePresence.color = isOnline ? Color.green : Color.gray;
		// Entries made by FriendManager.GetFriends never get a Facebook id, so they always show
		// the default picture.
		if (string.IsNullOrEmpty(facebookId)) {
			profilePicture.sprite = FriendManager.instance.friendDefaultPicture.sprite;
		}
	}
	public void StartChallenge(){
		ChallengeManager.instance.ChallengeUser (id, facebookId, displayName, Picture, isOnline);
	}
}
