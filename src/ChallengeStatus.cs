/// <summary>
/// The server's last answer about the open challenge.
/// </summary>
public enum ChallengeStatus{
	TURNTAKEN, COMPLETE, ERROR
}
