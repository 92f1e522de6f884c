/*
 * Lazy singleton holding the coin balance, cached in PlayerPrefs and changed through GameServer.
 * Each change sets CoinUpdated so readers know to redraw.
 */
using UnityEngine;
public class CoinManager {
	const int INITIAL_REWARD = 40;
	int _coins;
	private static CoinManager _instance;
	private CoinManager(){
		// Restores the cached balance, 0 on first run, and flags it so the first reader displays
		// it.
		_coins = PlayerPrefs.GetInt ("c1", 0);
		CoinUpdated = true;
	}
	public static CoinManager Instance {
		get { 
			if (_instance == null) {
				_instance = new CoinManager ();
			}
			return _instance;
		}
	}
	/// <summary>
	/// Stores a balance given by the caller without asking the server.
	/// </summary>
	public void RefreshCoins(int c){
		_coins = c;
		PlayerPrefs.SetInt ("c1", _coins);
		PlayerPrefs.Save ();
		CoinUpdated = true;
	}
	public void AddCoins(int c){
		int balance = GameServer.Instance.AddCoins (AccountController.Instance.uuId, c);
		// The server returns the new balance; a negative value counts as failure and leaves Coins
		// unchanged, e.g. 50 becomes the balance but -1 does nothing.
		OnComplete (new MessageResult { error = balance < 0, amount = balance });
	}
	void OnComplete(MessageResult msg){
		if (msg != null && !msg.error) {
			Coins = msg.amount;
		}
	}
	public int Coins{
		get { return _coins; }
		private set {
			// Saved to PlayerPrefs before the field changes, so the cache and memory agree after
			// every set.
			PlayerPrefs.SetInt ("c1", value);
			PlayerPrefs.Save ();
			_coins = value;
			CoinUpdated = true;
		}
	}
	public bool CoinUpdated { get; set; }
}
