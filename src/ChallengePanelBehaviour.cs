/*
 * Holds the challenge dialog's list containers and wait panel, and on its first frame asks
 * ChallengeManager to fill the invite and running lists.
 */
using UnityEngine;
using UnityEngine.UI;
public class ChallengePanelBehaviour : MonoBehaviour {

	public GameObject runningListView;
	public GameObject inviteListView;
	public GameObject waitPanel;

	// Use this for initialization
	void Start () {
		// Start runs on the first frame after OpenChallenges instantiated the dialog, by which
		// time the list containers have been copied into the manager.
		ChallengeManager.instance.GetChallengeInvites ();
		ChallengeManager.instance.GetRunningChallenges ();
	}

	public void Close(){
		// Only the panel is destroyed; the isChallengesOpen flag and the invite badge are updated
		// only by ChallengeManager.CloseChallenges.
		Destroy (this.gameObject);
	}
}
