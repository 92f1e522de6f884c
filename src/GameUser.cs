/*
 * Plain data holder for one player's identifiers, name, online flag, coins and picture.
 */
using UnityEngine;

public class GameUser
{
    public string DisplayName;
    public string UserId;
    public string FacebookId;
    public bool isOnline;
    public int Coins;
    public Texture2D Picture;

    public GameUser() {
        
    }

    /// <summary>
    /// Leaves isOnline false and Coins zero.
    /// </summary>
    public GameUser(string id, string facebookId, string displayName, Texture2D pic) {
        UserId = id;
        FacebookId = facebookId;
        DisplayName = displayName;
        Picture = pic;        
    }
}
