/*
 * Holds the last awakened instance in a static field and copies the user's name and id from
 * AccountController when asked.
 */
using UnityEngine;
using UnityEngine.UI;

public class UserManager : MonoBehaviour
{
    public static UserManager instance;

    public string userName;
    public string userId;
    public bool isPicLoaded;
    private string facebookId;
    public Texture2D profilePicture;

    void Awake()
    {
        instance = this;
    }

    public void GetUserInformation()
    {
        userName = AccountController.Instance.UserName;
        userId = AccountController.Instance.UserId;
    }
}
