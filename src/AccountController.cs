using System;
using UnityEngine;
/// <summary>
/// Lazy singleton. The last successful login lives in PlayerPrefs, so the next run finds it and logs
/// back in; log off forgets its type but keeps the id, which picks the login routes offered.
/// </summary>
public class AccountController {
	public enum UserTypes{
		NotLogin = 0, Guest = 1, Email = 2, Facebook = 3, Offline = 4
	}
	private static AccountController _instance;
	private AccountController(){
		UserType = (UserTypes)PlayerPrefs.GetInt ("UserType", 0);
		UserName = PlayerPrefs.GetString ("UserName", "");
		UserId = PlayerPrefs.GetString ("UserId", "");
		Password = PlayerPrefs.GetString ("Password", "");
		uuId = PlayerPrefs.GetString ("uuId", "");
	}
	public static AccountController Instance {
		get { 
			if (_instance == null) {
				_instance = new AccountController ();
			}
			return _instance;
		}
	}
	public UserTypes UserType { get; set; }
	public string UserName { get; set; }
	public string UserId { get; set; }
	public string Password { get; set; }
	public string uuId { get; set; }
	public bool gsAvailable {
		get { return GameServer.Instance.Available; }
	}
	public void LoginAsGuest(string displayName, Action<UserAccount> callback){
		// A stored guest id logs back in to the same player; otherwise the device gets a new one.
		string guestId = UserId.StartsWith ("Guest_") ? UserId : "Guest_" + Guid.NewGuid ().ToString ("N").Substring (0, 8);
		Reply (GameServer.Instance.LoginAsGuest (guestId, displayName), UserTypes.Guest, guestId, "", callback);
	}
	public void LoginWithEmail(string email, string password, Action<UserAccount> callback){
		Reply (GameServer.Instance.LoginWithEmail (email, password), UserTypes.Email, email, password, callback);
	}
	public void RegisterWithEmail(string email, string password, string displayName, string facebookId, Action<UserAccount> callback){
		Reply (GameServer.Instance.RegisterWithEmail (email, password, displayName), UserTypes.Email, email, password, callback);
	}
	public void LoginWithFacebook(string accessToken, Action<UserAccount> callback){
		Reply (GameServer.Instance.LoginWithFacebook (accessToken), UserTypes.Facebook, "", "", callback);
	}
	public void LogOff(Action<bool> callback){
		bool success = GameServer.Instance.LogOff (uuId);
		if (success) {
			PlayerPrefs.SetInt ("UserType", (int)UserTypes.NotLogin);
		}
		callback (success);
	}
	/// <summary>
	/// No server gives a null reply; a refused login an error reply and the state unchanged.
	/// </summary>
	void Reply(GameServer.Player player, UserTypes type, string id, string password, Action<UserAccount> callback){
		if (!gsAvailable) {
			callback (null);
			return;
		}
		if (player == null) {
			callback (new UserAccount { error = true });
			return;
		}
		UserType = type;
		UserName = player.displayName;
		UserId = id;
		Password = password;
		uuId = player.id;
		PlayerPrefs.SetInt ("UserType", (int)type);
		PlayerPrefs.SetString ("UserName", UserName);
		PlayerPrefs.SetString ("UserId", UserId);
		PlayerPrefs.SetString ("Password", Password);
		PlayerPrefs.SetString ("uuId", uuId);
		PlayerPrefs.Save ();
		CoinManager.Instance.RefreshCoins (player.coins);
		callback (new UserAccount ());
	}
}
