/// <summary>
/// The game server's reply to a login; error is set when the login was refused.
/// </summary>
public class UserAccount{
	public bool error;
}
/// <summary>
/// The game server's reply to a coin request, with the new balance.
/// </summary>
public class MessageResult{
	public bool error;
	public int amount;
}
