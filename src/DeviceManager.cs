/*
 * Stores the last started instance for static access and opens the device's SMS app with the
 * localized invitation text as the message body.
 */
using UnityEngine;

public class DeviceManager : MonoBehaviour {

	private static DeviceManager _instance;
	// Use this for initialization
	void Start () {
		_instance = this;
	}

	public static DeviceManager Instance{
		get{ return _instance; }
	}
	public void SendInvite(){
		string body = LanguageManager.Instance.GetString ("play invitation");
		Application.OpenURL ("sms:?body=" + System.Uri.EscapeDataString (body));
	}
}
