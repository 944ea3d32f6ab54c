// Stand-in for the game's server: its state, in memory, built from the clients' own requests.
using System.Security.Cryptography;

namespace GameServer;

public record GoodsItem(long product_type, long product_id, int product_count, string product_expiry_date);

public class User
{
    public long Id;
    public string Hash;
    public string Phone;
    public string Name;
    public int Status = 2;
    public float Gold = 1000;
    public float Diamonds = 10;
    public string Avatar = "";
    public string Email = "";
    public bool EmailConfirmed;
    public DateTime LastLoginDay;
    public List<GoodsItem> Goods = new();
    public List<object> Subscriptions = new();

    public string Queue => "user-" + Id;
}

public class ServerState
{
    public const float DailyGold = 100;

    readonly object sync = new();
    readonly Dictionary<string, string> smsCodes = new();
    readonly Dictionary<string, User> usersByPhone = new();
    readonly Dictionary<string, User> usersByHash = new();
    long lastUserId;

    /// <summary>Makes a new 4-digit code for the phone; it replaces any code sent before.</summary>
    public string SendCode(string phone)
    {
        lock (sync)
            return smsCodes[phone] = RandomNumberGenerator.GetInt32(10000).ToString("D4");
    }

    /// <summary>The user of that phone, made on its first activation; null when the code is not the one sent.</summary>
    public User Activate(string phone, string code)
    {
        lock (sync)
        {
            if (phone == null || !smsCodes.TryGetValue(phone, out var sent) || sent != code)
                return null;
            smsCodes.Remove(phone);
            if (!usersByPhone.TryGetValue(phone, out var user))
            {
                long id = ++lastUserId;
                user = new User { Id = id, Phone = phone, Name = "Player" + id, Hash = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant() };
                usersByPhone[phone] = user;
                usersByHash[user.Hash] = user;
            }
            return user;
        }
    }

    public User Find(string hash)
    {
        lock (sync)
            return hash != null && usersByHash.TryGetValue(hash, out var user) ? user : null;
    }

    public List<User> Users()
    {
        lock (sync)
            return usersByHash.Values.ToList();
    }

    /// <summary>True on the user's first login of the calendar day, which adds the daily gold.</summary>
    public bool Login(User user)
    {
        lock (sync)
        {
            if (user.LastLoginDay == DateTime.Today)
                return false;
            user.LastLoginDay = DateTime.Today;
            user.Gold += DailyGold;
            return true;
        }
    }
}
