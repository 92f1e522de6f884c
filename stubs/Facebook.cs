// Stand-in for the Facebook SDK: no sign-in service can be reached here, so it initialises and refuses every login.
using System;

public class FacebookSdk
{
    public static bool IsInitialized { get; private set; }

    public static void Init(Action onInitComplete)
    {
        IsInitialized = true;
        onInitComplete?.Invoke();
    }

    // Answers at once with the refusal's error text.
    public static void LogIn(Action<string> onResult)
    {
        onResult("Facebook login is not available");
    }

    public static void LogOut()
    {
    }

    // Both need a logged-in user, so they are refused too.
    public static bool AppInvite(string appLink, string previewImageUrl)
    {
        return false;
    }

    public static bool ShareLink(string title, string description, string imageUrl)
    {
        return false;
    }
}
