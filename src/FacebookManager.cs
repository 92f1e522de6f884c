using UnityEngine;
/// <summary>
/// Lazy singleton; the private constructor blocks other instances.
/// </summary>
public class FacebookManager
{
	private static string appLink = "https://fb.me/YOUR_FB_APP_LINK_ID";
	private static string previewImgLink = "https://www.alsator.com/images/dominoinvite.jpg";
	private static string shareImgLink = "https://www.alsator.com/images/sharelink.jpg";

	private static FacebookManager _instance;

	public static FacebookManager Instance { 
		get {
			if (_instance == null) {
				_instance = new FacebookManager ();
			}
			return _instance;
		}
	}
	private FacebookManager ()
	{
	}
	public string GetAccessToken()
	{
		// No login is ever granted here, so there is no token.
		return "";
	}

	public void Init()
	{
		FacebookSdk.Init (OnInitComplete);
	}
	public bool IsInitialized{
		get{ return FacebookSdk.IsInitialized; }
	}
	/// <summary>
	/// True once the SDK has answered a login, refused ones too; IsLoggedInError tells which.
	/// </summary>
	public bool IsLoggedIn { get; private set; }
	private void OnInitComplete(){
		Debug.Log ("FB Initialized");
	}
	public bool IsLoggedInError{ get; set; }
	public void Login() {
		FacebookSdk.LogIn (OnLoginResult);
	}
	private void OnLoginResult(string error){
		IsLoggedInError = error != null;
		IsLoggedIn = true;
	}

	public void LogOut() {
		FacebookSdk.LogOut ();
		IsLoggedIn = false;
	}
	public void Invite(){
		FacebookSdk.AppInvite (appLink, previewImgLink);
	}
	public void Share(string title, string desc){
		FacebookSdk.ShareLink (title, desc, shareImgLink);
	}
}
