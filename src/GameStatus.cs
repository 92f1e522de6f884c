/// <summary>
/// The states of GameLogic's Update; one step runs per frame.
/// </summary>
public enum GameStatus{
	IDLE, INITIALIZING, SHUFFLING, DRAWING, DRAWING_MORE, DRAWING_SENT, DRAWING_CPU, DRAWING_MORE_CPU,
	CLEANING_BONEYARD, START_PLAYING, START_ROUND, START_ROUND_SENT, MOVING, PLAYING, WAITING_TURN,
	WAITING_ACCEPT, WAITING_START, WIN, CANCEL, CLOSE
}
/// <summary>
/// The end of the line a move was laid at; NONE when no tile was laid.
/// </summary>
public enum EndPlayed{
	NONE, CENTER, FIRST, LAST
}
