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
		// As written, the token is always empty and IsInitialized and IsLoggedIn always return
		// false.
		return "";
	}

	public void Init()
	{
	}
	public bool IsInitialized{
		get{ return false; }
	}
	public bool IsLoggedIn {
		get{ return false; }
	}
	private void OnInitComplete(){
		Debug.Log ("FB Initialized");
	}
	public bool IsLoggedInError{ get; set; }
	public void Login() {
	}

	public void LogOut() {
	}
	public void Invite(){
	}
	public void Share(string title, string desc){
	}
}
