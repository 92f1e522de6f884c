/*
 * One row of the running-challenges list. GetRunningChallenges fills its ids, names, turn holder
 * and game data before Start. Start then picks the opponent, writes the label and status, and
 * enables Play only on the local player's turn.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
public class ChallengeRunEntry : MonoBehaviour {
	public string challengeId;
	public string turnStatus;
	public SerializableGameData gameData;
	public string[] gameBoard;
	public Text challengeLabel, statusLabel;
	public Image opponentPic;
	public int maxDouble, maxScore;
	private Texture2D opponentPicture;
	public Button playButton;
	public List<string> playerNames = new List<string>();
	public List<string> playerIds = new List<string>();
	public List<string> facebookIds = new List<string>();
	private string opponentId;
	private string opponentDisplayName;
	private string facebookId;

	// Use this for initialization
	void Start () {
		// The opponent is the first listed player whose id differs from the local account.
		for (int i = 0; i < playerIds.Count; i++) {
			if (playerIds[i] != AccountController.Instance.uuId) {
				opponentId = playerIds [i];
				opponentDisplayName = playerNames [i];
				facebookId = facebookIds [i];
				GetFBPicture (facebookIds [i], opponentPic);
				break;
			}
		}
		// Assumes exactly the two names added by GetRunningChallenges, challenger first.
		challengeLabel.text = playerNames [0] + " VS " + playerNames [1];
		// turnStatus holds the id of the player to move; e.g. if it equals the local id the row
		// shows the "turn" text and Play is clickable.
		if (turnStatus == AccountController.Instance.uuId) {
			statusLabel.text = LanguageManager.Instance.GetString ("turn");
			playButton.interactable = true;
		} else {
			playButton.interactable = false;
			for (int i = 0; i < playerIds.Count; i++) {
				if (playerIds [i] == turnStatus) {
					// Otherwise the localized "other turn" format gets the name of the player
					// whose id matches turnStatus.
					statusLabel.text = string.Format (LanguageManager.Instance.GetString ("other turn"), playerNames [i]);
					break;
				}
			}
		}
	}
	public void StartGame(){
		// Uses the opponent fields chosen in Start, so it only works after Start has run.
		ChallengeManager.instance.Play (gameData, challengeId, opponentId, facebookId, opponentDisplayName, opponentPicture, maxDouble, maxScore);
	}
	public void GetFBPicture(string facebookId, Image pic){
	}
}
