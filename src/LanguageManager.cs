/*
 * Looks up display text by key in one dictionary filled when the instance is made. Nothing adds to
 * or changes that dictionary afterward, so each key always gives the same string.
 */
using System.Collections.Generic;
/// <summary>
/// Lazy singleton holding the game's English texts. {0} and {1} take the values callers format in;
/// an unknown key comes back as itself, since some callers pass ready-made text.
/// </summary>
public class LanguageManager {
	private static LanguageManager _instance;
	/// <summary>
	/// Keys match exactly, case included: "Friend Not found" is found, but "friend not found" would
	/// come back as itself. The keys "online required" and "User need to be online" give the same
	/// text.
	/// </summary>
	private Dictionary<string, string> texts = new Dictionary<string, string> {
		{ "turn", "Your turn" },
		{ "other turn", "{0}'s turn" },
		{ "play invitation", "Let's play dominoes! Download the game and challenge me." },
		{ "opponent", "Opponent" },
		{ "Friend Not found", "Friend not found" },
		{ "Friend added", "Friend added" },
		{ "Adding friend failed", "Adding friend failed" },
		{ "no friends", "You have no friends yet. Find one to play with." },
		{ "Error loading friends", "Error loading friends" },
		{ "Error logging in", "Error logging in" },
		{ "Cannot connect to the internet", "Cannot connect to the internet" },
		{ "please wait", "Please wait..." },
		{ "signing out", "Signing out..." },
		{ "signed out", "Signed out" },
		{ "sign out error", "Error signing out" },
		{ "online required", "You need to be online for this" },
		{ "User need to be online", "You need to be online for this" },
		{ "only email and facebook", "Only e-mail and Facebook accounts can play with friends" },
		{ "insufficient coins", "You need at least ¢5 to play" },
		{ "insufficient coins buy", "You need at least ¢5 to play. Buy coins in the store." },
		{ "insufficient win score", "You don't have enough coins for this stake" },
		{ "Ad Failed", "No video available now, try again later" },
		{ "Match Not Found", "Match not found" },
		{ "Quick Match Failed to Start", "The quick match failed to start" },
		{ "error receiving", "Error receiving data" },
		{ "nobody doubles", "Nobody has a double: you start" },
		{ "opponent starts double", "The highest double {0}-{0} starts" },
		{ "you start round", "You start the round" },
		{ "cpu starts", "The CPU starts the round" },
		{ "opponent starts", "Your opponent starts the round" },
		{ "you starting", "You start with {0}" },
		{ "playing", "You play {0}" },
		{ "opponent playing", "Your opponent plays {0}" },
		{ "cpu playing", "The CPU plays {0}" },
		{ "cpu drawing", "The CPU is drawing" },
		{ "opponent drawing more", "Your opponent draws from the boneyard" },
		{ "your turn", "Your turn: play on {0} or {1}" },
		{ "waiting turn", "Waiting for your opponent: ends {0} and {1}" },
		{ "invalid", "That tile doesn't fit: play on {0} or {1}" },
		{ "opponent passes", "Your opponent passes: ends {0} and {1}" },
		{ "opponent passes dlg", "Your opponent has no tile to play and passes" },
		{ "you passed", "You passed" },
		{ "you pass", "You have no tile to play and pass" },
		{ "updating", "Updating..." },
		{ "updating opponent", "Updating your opponent..." },
		{ "waiting opponent draw", "Waiting for your opponent to draw" },
		{ "waiting opponent continue", "Waiting for your opponent to continue" },
		{ "game blocked", "The game is blocked" },
		{ "game over", "Game over" },
		{ "tight", "A tie: nobody scores" },
		{ "you win round", "You win the round" },
		{ "opponent wins round", "Your opponent wins the round" },
		{ "want to continue", "Do you want to continue?" },
		{ "win", "You win!" },
		{ "lose", "You lose" },
		{ "final score", "Final score: " },
		{ "want to save", "Do you want to save the game?" },
		{ "want to exit", "Do you want to exit?" },
		{ "want to leave", "Do you want to leave? You will lose the match" },
		{ "if leave lose", "If you leave you lose the match. Leave?" },
		{ "no saved", "There is no saved game" },
		{ "share title", "I won ¢{0} playing dominoes!" },
		{ "share desc", "Come and play dominoes with me." }
	};
	public static LanguageManager Instance {
		get { 
			if (_instance == null) {
				_instance = new LanguageManager ();
			}
			return _instance;
		}
	}
	/// <summary>
	/// Private, so Instance is the only way to get one.
	/// </summary>
	private LanguageManager(){
	}
	public string GetString(string key){
		string text;
		// TryGetValue gives the text when the key is present and the key itself otherwise, so
		// GetString("Hello") returns "Hello". A null key makes the dictionary throw
		// ArgumentNullException.
		return texts.TryGetValue (key, out text) ? text : key;
	}
}
