// Stand-in for the game's online server: accounts, coins, friends, challenges and matchmaking, in-process, its data in server.json in the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;

public class GameServer
{
    public class Player
    {
        public string id;
        public string displayName;
        public string email;
        public string password;
        public string guestId;
        public int coins;
        public List<string> friends = new List<string>();
    }

    public class Challenge
    {
        public string id;
        public string challengerId;
        public string challengedId;
        public string nextPlayer;
        public string state;
        public string winner;
        public int maxDouble;
        public int maxScore;
        public int gameMode;
        public int bid;
        public string gameData;
    }

    // A message pushed to a player: MatchFound, MatchNotFound, ChallengeIssued, ChallengeStarted, ChallengeTurnTaken, ChallengeWon, ChallengeLost.
    public class Message
    {
        public string type;
        public string playerId;
        public string challengeId;
        public string opponentId;
    }

    private class Data
    {
        public List<Player> players = new List<Player>();
        public List<Challenge> challenges = new List<Challenge>();
        public List<Message> pending = new List<Message>();
    }

    private static GameServer instance;
    private static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
    private Data data;
    private List<string> matchQueue = new List<string>();
    private string session;

    // The client's one listener for pushed messages; setting it replaces the last.
    public Action<Message> MessageListener;

    // Seconds a match search waits for a second player before MatchNotFound.
    public float MatchTimeout = 3f;

    public static GameServer Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameServer();
            }
            return instance;
        }
    }

    // Drops the instance, so the next one reads the data folder again.
    public static void Reset()
    {
        instance = null;
    }

    private GameServer()
    {
        string path = FilePath;
        data = File.Exists(path) ? JsonSerializer.Deserialize<Data>(File.ReadAllText(path), options) : new Data();
    }

    private static string FilePath => Path.Combine(Application.persistentDataPath, "server.json");

    public bool Available => true;

    private void Save()
    {
        File.WriteAllText(FilePath, JsonSerializer.Serialize(data, options));
    }

    // The logged-in player gets a message at once; any other player when they next log in.
    private void Send(string type, string playerId, string challengeId = null, string opponentId = null)
    {
        Message m = new Message { type = type, playerId = playerId, challengeId = challengeId, opponentId = opponentId };
        if (playerId == session)
        {
            MessageListener?.Invoke(m);
            return;
        }
        data.pending.Add(m);
        Save();
    }

    // Starts the player's session; the messages kept for them arrive at the end of the frame.
    private Player Login(Player p)
    {
        if (p != null)
        {
            session = p.id;
            Engine.After(0, () =>
            {
                foreach (Message m in data.pending.Where(x => x.playerId == session).ToList())
                {
                    data.pending.Remove(m);
                    MessageListener?.Invoke(m);
                }
                Save();
            });
        }
        return p;
    }

    public Player GetPlayer(string playerId)
    {
        return data.players.FirstOrDefault(p => p.id == playerId);
    }

    private Player NewPlayer(string displayName)
    {
        Player p = new Player { id = "player" + (data.players.Count + 1), displayName = displayName };
        data.players.Add(p);
        return p;
    }

    // A guest is known by the id its device keeps; a new id makes a new player.
    public Player LoginAsGuest(string guestId, string displayName)
    {
        Player p = data.players.FirstOrDefault(x => x.guestId == guestId);
        if (p == null)
        {
            p = NewPlayer(displayName);
            p.guestId = guestId;
            Save();
        }
        return Login(p);
    }

    // Null when the address is already taken.
    public Player RegisterWithEmail(string email, string password, string displayName)
    {
        if (string.IsNullOrEmpty(email) || data.players.Any(x => x.email == email))
        {
            return null;
        }
        Player p = NewPlayer(displayName);
        p.email = email;
        p.password = password;
        Save();
        return Login(p);
    }

    // Null when the address is unknown or the password wrong.
    public Player LoginWithEmail(string email, string password)
    {
        return Login(data.players.FirstOrDefault(x => x.email == email && x.password == password));
    }

    // No sign-in service can be reached here, so every Facebook login is refused.
    public Player LoginWithFacebook(string accessToken)
    {
        return null;
    }

    public bool LogOff(string playerId)
    {
        matchQueue.Remove(playerId);
        if (session == playerId)
        {
            session = null;
        }
        return true;
    }

    // The new balance, or -1 for an unknown player.
    public int AddCoins(string playerId, int amount)
    {
        Player p = GetPlayer(playerId);
        if (p == null)
        {
            return -1;
        }
        p.coins += amount;
        Save();
        return p.coins;
    }

    // By display name or e-mail address.
    public Player FindPlayer(string nameOrEmail)
    {
        return data.players.FirstOrDefault(x => x.displayName == nameOrEmail || (x.email != null && x.email == nameOrEmail));
    }

    public bool AddFriend(string playerId, string friendId)
    {
        Player p = GetPlayer(playerId);
        if (p == null || GetPlayer(friendId) == null || playerId == friendId)
        {
            return false;
        }
        if (!p.friends.Contains(friendId))
        {
            p.friends.Add(friendId);
            Save();
        }
        return true;
    }

    public List<Player> GetFriends(string playerId)
    {
        Player p = GetPlayer(playerId);
        return p == null ? null : p.friends.Select(GetPlayer).Where(f => f != null).ToList();
    }

    // With another player searching, both get MatchFound; otherwise MatchNotFound after MatchTimeout.
    public bool FindMatch(string playerId)
    {
        if (GetPlayer(playerId) == null)
        {
            return false;
        }
        string other = matchQueue.FirstOrDefault(x => x != playerId);
        if (other != null)
        {
            matchQueue.Remove(other);
            Send("MatchFound", other, null, playerId);
            Send("MatchFound", playerId, null, other);
            return true;
        }
        if (!matchQueue.Contains(playerId))
        {
            matchQueue.Add(playerId);
        }
        Engine.After(MatchTimeout, () =>
        {
            if (matchQueue.Remove(playerId))
            {
                Send("MatchNotFound", playerId);
            }
        });
        return true;
    }

    public void CancelMatch(string playerId)
    {
        matchQueue.Remove(playerId);
    }

    // Null with the reason when refused: an unknown player, or a stake above either balance.
    public Challenge CreateChallenge(string challengerId, string challengedId, int maxDouble, int maxScore, int gameMode, int bid, out string reason)
    {
        Player challenger = GetPlayer(challengerId);
        Player challenged = GetPlayer(challengedId);
        reason = challenger == null || challenged == null ? "The player is unknown" : challenger.coins < bid || challenged.coins < bid ? "Not enough coins for the stake" : null;
        if (reason != null)
        {
            return null;
        }
        Challenge c = new Challenge
        {
            id = "challenge" + (data.challenges.Count + 1), challengerId = challengerId, challengedId = challengedId,
            nextPlayer = challengerId, state = "ISSUED", maxDouble = maxDouble, maxScore = maxScore, gameMode = gameMode, bid = bid
        };
        data.challenges.Add(c);
        Save();
        Send("ChallengeIssued", challengedId, c.id, challengerId);
        return c;
    }

    public Challenge GetChallenge(string challengeId)
    {
        return data.challenges.FirstOrDefault(c => c.id == challengeId);
    }

    // The challenges of a player in a state: ISSUED ones sent to them, RUNNING ones they play in.
    public List<Challenge> ListChallenges(string playerId, string state)
    {
        return data.challenges.Where(c => c.state == state && (c.challengedId == playerId || (state == "RUNNING" && c.challengerId == playerId))).ToList();
    }

    public bool AcceptChallenge(string challengeId, string playerId)
    {
        Challenge c = GetChallenge(challengeId);
        if (c == null || c.state != "ISSUED" || c.challengedId != playerId)
        {
            return false;
        }
        c.state = "RUNNING";
        Save();
        Send("ChallengeStarted", c.challengerId, c.id, playerId);
        Send("ChallengeStarted", playerId, c.id, c.challengerId);
        return true;
    }

    private static string Opponent(Challenge c, string playerId)
    {
        return c.challengerId == playerId ? c.challengedId : c.challengerId;
    }

    private bool Plays(Challenge c, string playerId)
    {
        return c != null && (c.challengerId == playerId || c.challengedId == playerId);
    }

    // Only the player whose turn it is, in a challenge not ended, can take a turn.
    public bool TakeTurn(string challengeId, string playerId, string gameData)
    {
        Challenge c = GetChallenge(challengeId);
        if (!Plays(c, playerId) || c.nextPlayer != playerId || (c.state != "RUNNING" && c.state != "ISSUED"))
        {
            return false;
        }
        c.gameData = gameData;
        c.nextPlayer = Opponent(c, playerId);
        Save();
        Send("ChallengeTurnTaken", c.nextPlayer, c.id, playerId);
        return true;
    }

    // Ends a running challenge: the stake goes from the loser to the winner.
    public bool EndChallenge(string challengeId, string playerId, string winnerId, string gameData)
    {
        Challenge c = GetChallenge(challengeId);
        if (!Plays(c, playerId) || !Plays(c, winnerId) || c.state != "RUNNING")
        {
            return false;
        }
        string loserId = Opponent(c, winnerId);
        c.state = "COMPLETE";
        c.winner = winnerId;
        c.gameData = gameData;
        AddCoins(winnerId, c.bid);
        AddCoins(loserId, -c.bid);
        Send("ChallengeWon", winnerId, c.id, loserId);
        Send("ChallengeLost", loserId, c.id, winnerId);
        return true;
    }

    // Only the challenger can withdraw, and only before the challenge is accepted.
    public bool WithdrawChallenge(string challengeId, string playerId)
    {
        Challenge c = GetChallenge(challengeId);
        if (c == null || c.state != "ISSUED" || c.challengerId != playerId)
        {
            return false;
        }
        c.state = "WITHDRAWN";
        Save();
        return true;
    }
}
