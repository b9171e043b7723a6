/*
 * Newtonsoft.Json models of the user side of the server's replies: login keys, obtained and
 * available bonuses, the profile with its contact, the level, balance and currency, and a received
 * bonus. Constructors fill nested objects and lists, so a reply that omits them still leaves them
 * non-null, which SessionData relies on when it walks UserData.Profile.UserContact. Bonus fields
 * that may be absent use nullable types, so "no value" stays distinct from zero.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Core.Server.Response.User
{
    public class AuthData
    {
        [JsonProperty("login")]
        public string Login { get; set; }

        [JsonProperty("fkey")]
        public string FKey { get; set; }
    }

    public class Bonus
    {
        [JsonProperty("sysname")]
        public string SysName { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Nullable, so a bonus without a sum stays null instead of reading as 0; the same holds
        /// for Date, Progress and LeftSeconds below.
        /// </summary>
        [JsonProperty("sum")]
        public double? Sum { get; set; }

        [JsonProperty("date")]
        public long? Date { get; set; }

        /// <summary>
        /// Deposit limits arrive as strings, unlike the numeric Sum, so callers must parse them
        /// before comparing.
        /// </summary>
        [JsonProperty("min_dep_sum")]
        public string MinDepSum { get; set; }

        [JsonProperty("max_dep_sum")]
        public string MaxDepSum { get; set; }

        [JsonProperty("progress")]
        public double? Progress { get; set; }

        [JsonProperty("link")]
        public string Link { get; set; }

        [JsonProperty("left_seconds")]
        public long? LeftSeconds { get; set; }
    }

    public class BonusData
    {
        [JsonProperty("obtained")]
        public List<Bonus> ObtainedBonuses { get; set; }

        [JsonProperty("available")]
        public List<Bonus> AvailableBonuses { get; set; }

        /// <summary>
        /// Both lists start empty, so code that loops over them needs no null check when the reply
        /// omits "obtained" or "available".
        /// </summary>
        public BonusData()
        {
            ObtainedBonuses = new List<Bonus>();
            AvailableBonuses = new List<Bonus>();
        }
    }

    public class UserContact
    {
        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("mobile")]
        public string Mobile { get; set; }
    }

    public class Profile
    {
        [JsonProperty("fake_name")]
        public string FakeName { get; set; }

        [JsonProperty("contact")]
        public UserContact UserContact { get; set; }

        [JsonProperty("first_name")]
        public string FirstName { get; set; }

        [JsonProperty("last_name")]
        public string LastName { get; set; }

        [JsonProperty("middle_name")]
        public string MiddleName { get; set; }

        /// <summary>yyyy-MM-dd, or null when unknown.</summary>
        [JsonProperty("birth_date")]
        public string BirthDate { get; set; }

        [JsonProperty("sex")]
        public int Sex { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("zip_code")]
        public string ZipCode { get; set; }

        [JsonProperty("address")]
        public string Address { get; set; }

        /// <summary>
        /// The contact starts empty so SessionData.ShowRegisterPopup can read UserContact.Email on
        /// a fresh session; with no contact it reads as "no e-mail", which means registration is
        /// still needed.
        /// </summary>
        public Profile()
        {
            UserContact = new UserContact();
        }
    }

    public class Level
    {
        [JsonProperty("sysname")]
        public string SysName { get; set; }
    }

    public class UserData
    {
        [JsonProperty("profile")]
        public Profile Profile { get; set; }

        [JsonProperty("level")]
        public Level Level { get; set; }

        [JsonProperty("balance")]
        public double Balance { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; }

        /// <summary>
        /// Profile and Level start as empty objects, so UserData.Profile.UserContact and
        /// UserData.Level.SysName can be reached before any reply has arrived.
        /// </summary>
        public UserData()
        {
            Profile = new Profile();
            Level = new Level();
        }
    }

    public class ReceivedBonus
    {
        [JsonProperty("sysname")]
        public string SysName { get; set; }

        [JsonProperty("sum")]
        public double? Sum { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }
    }
}
