// Stand-in for the game's server: an HttpListener on 127.0.0.1 serving the client's API (users, bonuses, cashier, support, bonus game) and its static files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public class User
    {
        public string Login, FKey, Udid, Email, Password, FakeName;
        public string FirstName, LastName, MiddleName, BirthDate, Country, City, ZipCode, Address, Mobile;
        public int Sex;
        public string Level = "platinum";
        public double Balance;
        public string Currency = "RUB";
        public bool AccessDenied, Banned;
        public string BanReason = "Rules violation";
        public string Referral, TransactionId, Tr;
        public bool ReferralIsTransactionId;
        public List<string> Cards = new List<string>();
        public List<string> Mobiles = new List<string>();
        /// <summary>Reason of the last failed payment, by payment type ("cc", "qiwi", "mk").</summary>
        public Dictionary<string, string> LastBillingError = new Dictionary<string, string>();
        public int SafeLives, SafeHivesLeft;
    }

    public class Bonus
    {
        public string SysName, Name, MinDepSum, MaxDepSum, Link;
        public double? Sum, Progress;
        /// <summary>Unix seconds when the bonus ends (null: no end).</summary>
        public long? EndsAt;
        public bool Obtained;
    }

    public class DepositLimits
    {
        public double Min, Max;
    }

    public class Payment
    {
        public int Id;
        public string Login, Type, Currency, Card, Number;
        public int Sum;
        public bool SaveNumber;
        /// <summary>"pending", "ok" or "failed".</summary>
        public string Status;
        public long Time;
    }

    public class SupportMessage
    {
        public string Login, Name, Email, Subject, Message;
    }

    public class SentPassword
    {
        public string Login, Contact, Password;
    }

    public class ApiError : Exception
    {
        public readonly int State;
        public readonly string Code;
        public readonly string Field;

        public ApiError(int state, string code, string message, string field = null) : base(message)
        {
            State = state;
            Code = code;
            Field = field;
        }
    }

    public class Server
    {
        public readonly object Lock = new object();
        public readonly int Port;
        public readonly List<User> Users = new List<User>();
        /// <summary>Session cookie value → login.</summary>
        public readonly Dictionary<string, string> Sessions = new Dictionary<string, string>();
        public readonly List<Bonus> Bonuses = new List<Bonus>();
        /// <summary>Pop-up settings per bonus sysname (interval, title, messages, sum, payType, imageUrls, sums, localization_info).</summary>
        public readonly Dictionary<string, JObject> BonusPopups = new Dictionary<string, JObject>();
        public readonly Dictionary<string, DepositLimits> Cashier = new Dictionary<string, DepositLimits>
        {
            { "cc", new DepositLimits { Min = 100, Max = 15000 } },
            { "qiwi", new DepositLimits { Min = 50, Max = 15000 } },
            { "mk", new DepositLimits { Min = 50, Max = 5000 } }
        };
        public readonly List<Payment> Payments = new List<Payment>();
        public readonly List<SupportMessage> SupportMessages = new List<SupportMessage>();
        public readonly List<SentPassword> SentPasswords = new List<SentPassword>();
        public readonly List<string> Requests = new List<string>();
        public bool Origin = true, RealMode = true, AutoTermsEnabled = true;
        public string TermsVersion = "1";
        public int Pings;
        public Random Random = new Random();

        private HttpListener listener;
        private Thread thread;
        private int nextId = 1000;

        // A 1x1 PNG served for every bonus image.
        private static readonly byte[] Png = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==");

        public Server(int port)
        {
            Port = port;
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            Bonuses.Add(new Bonus { SysName = "eightdays1", Name = "Eight days", Sum = 500, MinDepSum = "100", MaxDepSum = "5000", EndsAt = now + 8 * 86400, Link = "/bonus/eightdays1" });
            Bonuses.Add(new Bonus { SysName = "vip", Name = "VIP", Sum = 1000, MinDepSum = "500", MaxDepSum = "15000", Link = "/bonus/vip" });
            Bonuses.Add(new Bonus { SysName = "added", Name = "Deposit bonus", Sum = 200, MinDepSum = "29.5", MaxDepSum = "3000", Progress = 40, Obtained = true, Link = "/bonus/added" });
            BonusPopups["eightdays1"] = JObject.Parse(@"{""interval"":3600,""title"":""Eight days"",""messages"":[""Deposit and get a bonus""],
                ""sum"":100,""payType"":""cc"",""imageUrls"":[""/images/bonus/eightdays1_{0}.png""],""sums"":{""eightdays1_platinum.png"":150},
                ""localization_info"":{""header"":[""Bonus""],""main_text"":[""Deposit {0}""],""additional_text"":[""More""],""bonus_values"":{""value1"":100},
                ""sum_rub"":{""sum1"":1000,""sum2"":500},""sum_usd"":{""sum1"":20,""sum2"":10}}}");
            BonusPopups["vip"] = JObject.Parse(@"{""interval"":86400,""title"":""VIP"",""messages"":[""Become a VIP""],""sum"":500,""payType"":""qiwi"",
                ""imageUrls"":[""/images/bonus/vip_{0}.png""],""localization_info"":{""header"":[""VIP""],""main_text"":[""Level up""],""additional_text"":[""Every level""],
                ""bonus_values"":{""value1_platinum"":5,""value2_platinum"":3},""sum_rub"":{""sum1_platinum"":5000,""sum2_platinum"":1000},
                ""sum_usd"":{""sum1_platinum"":100,""sum2_platinum"":20}}}");
        }

        public void Start()
        {
            listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", Port));
            listener.Start();
            thread = new Thread(Loop) { IsBackground = true };
            thread.Start();
        }

        public void Stop()
        {
            if (listener == null || !listener.IsListening)
                return;
            listener.Stop();
            listener.Close();
        }

        public User FindUser(string key)
        {
            lock (Lock)
                return string.IsNullOrEmpty(key) ? null : Users.FirstOrDefault(u => key == u.Login || key == u.Udid
                    || string.Equals(key, u.Email, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>What the payment page does: a new card payment succeeds (the card is saved, the money arrives) or fails.</summary>
        public void CompletePayment(int id, bool success, string card = "4111 **** **** 1111", string reason = "Card declined by the bank")
        {
            lock (Lock)
            {
                var payment = Payments.First(p => p.Id == id);
                var user = FindUser(payment.Login);
                payment.Status = success ? "ok" : "failed";
                if (success)
                {
                    user.Balance += payment.Sum;
                    if (!user.Cards.Contains(card))
                        user.Cards.Add(card);
                }
                else
                    user.LastBillingError[payment.Type] = reason;
            }
        }

        private void Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                try
                {
                    lock (Lock)
                        Handle(context);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            var path = request.Url.AbsolutePath;
            Requests.Add(request.HttpMethod + " " + path);

            if (request.HttpMethod == "GET")
            {
                var file = GetFile(path);
                response.StatusCode = file == null ? 404 : 200;
                Write(response, file ?? Encoding.UTF8.GetBytes("not found"));
                return;
            }

            JObject reply;
            try
            {
                var text = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
                var body = string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
                var data = Api(path, body, request, response);
                reply = new JObject { ["data"] = JToken.FromObject(data), ["ttl"] = 0, ["state"] = 200 };
            }
            catch (ApiError e)
            {
                reply = new JObject
                {
                    ["data"] = null, ["ttl"] = 0, ["state"] = e.State,
                    ["errors"] = new JArray(new JObject { ["code"] = e.Code, ["message"] = e.Message })
                };
                if (e.Field != null)
                    reply["validation"] = new JObject { [e.Field] = new JObject { ["message"] = e.Message } };
            }
            catch (JsonException)
            {
                reply = new JObject { ["data"] = null, ["ttl"] = 0, ["state"] = 400,
                    ["errors"] = new JArray(new JObject { ["code"] = "bad_request", ["message"] = "Body is not JSON" }) };
            }

            // The state of the envelope tells success from failure; HTTP itself always succeeds.
            response.ContentType = "application/json";
            Write(response, Encoding.UTF8.GetBytes(reply.ToString(Formatting.None)));
        }

        private static void Write(HttpListenerResponse response, byte[] bytes)
        {
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private byte[] GetFile(string path)
        {
            string text = null;
            if (path == "/time")
                text = new JObject { ["response"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() }.ToString(Formatting.None);
            else if (path.StartsWith("/settings/"))
                text = RealMode ? "{\"slotmenu_info_box_all_winnings\":\"All winnings\",\"language\":\"Russian\"}" : "{\"language\":\"Russian\"}";
            else if (path.StartsWith("/properties/"))
                text = string.Format("AutoTermsEnabled={0}\nTermsVersion={1}\n", AutoTermsEnabled ? "true" : "false", TermsVersion);
            else if (path == "/terms/" + TermsVersion + ".csv")
                text = string.Format("KEY,English,Russian\nterms_title,Terms of use v{0},Правила v{0}\nterms_text,\"Play fair, have fun\",Играйте честно\n", TermsVersion);
            else if (path.StartsWith("/images/") && path.EndsWith(".png"))
                return Png;
            return text == null ? null : Encoding.UTF8.GetBytes(text);
        }

        private object Api(string path, JObject body, HttpListenerRequest request, HttpListenerResponse response)
        {
            Func<string, string> s = key => body.Value<string>(key);
            switch (path)
            {
                case "/user/register":
                {
                    if (string.IsNullOrEmpty(s("udid")) || string.IsNullOrEmpty(s("password")))
                        throw new ApiError(400, "validation__invalid_param", "Udid and password are required", "udid");
                    if (Users.Any(u => u.Udid == s("udid")))
                        throw new ApiError(400, "validation__userreg_param_exists", "User already exists", "udid");
                    var id = nextId++;
                    var user = new User
                    {
                        Login = "player" + id, FKey = NewKey(), Udid = s("udid"), Email = s("email"), Password = s("password"),
                        FakeName = "Player" + id, Referral = s("referral"), TransactionId = s("transaction_id"), Tr = s("tr")
                    };
                    Users.Add(user);
                    return SignIn(user, response);
                }
                case "/user/login":
                {
                    var user = !string.IsNullOrEmpty(s("email")) && FindUser(s("email")) != null ? FindUser(s("email")) : Users.FirstOrDefault(u => u.Udid == s("udid"));
                    if (user == null)
                        throw new ApiError(404, "user__not_found", "User not found");
                    CheckAccess(user);
                    if (user.Password != s("password"))
                        throw new ApiError(400, "user__login_invalid_login", "Invalid login or password");
                    return SignIn(user, response);
                }
                case "/user/fastlogin":
                {
                    var user = Users.FirstOrDefault(u => u.Login == s("login") || u.Udid == s("login"));
                    if (user == null || string.IsNullOrEmpty(s("fkey")) || user.FKey != s("fkey"))
                        throw new ApiError(401, "user__login_invalid_login", "Invalid login key");
                    CheckAccess(user);
                    return SignIn(user, response);
                }
                case "/user/skin":
                    return new { origin = Origin };
                case "/user/restore":
                {
                    var user = FindUser(s("email"));
                    if (user == null)
                        throw new ApiError(404, "user__not_found", "User not found");
                    var contact = IsEmail(user.Email) ? user.Email : user.Mobile;
                    if (string.IsNullOrEmpty(contact))
                        throw new ApiError(400, "notification", "No e-mail or phone to send the password to", "contact");
                    user.Password = NewKey().Substring(0, 8);
                    SentPasswords.Add(new SentPassword { Login = user.Login, Contact = contact, Password = user.Password });
                    return new { };
                }
                case "/ping":
                    Pings++;
                    return new { time = DateTimeOffset.UtcNow.ToUnixTimeSeconds() };
                case "/support":
                {
                    if (string.IsNullOrWhiteSpace(s("message")))
                        throw new ApiError(400, "validation__invalid_param", "Message is empty", "message");
                    var user = CurrentUser(request, false);
                    SupportMessages.Add(new SupportMessage { Login = user == null ? null : user.Login, Name = s("name"),
                        Email = s("email"), Subject = s("subject"), Message = s("message") });
                    return new { };
                }
            }
            return UserApi(path, body, s, CurrentUser(request, true));
        }

        private object UserApi(string path, JObject body, Func<string, string> s, User user)
        {
            switch (path)
            {
                case "/user/info":
                    return UserInfo(user);
                case "/user/balance":
                    return new { balance = user.Balance, currency = user.Currency };
                case "/user/save":
                {
                    var mobile = s("mobile") ?? string.Empty;
                    if (mobile.Length > 0 && !Regex.IsMatch(mobile, @"^\d{10,15}$"))
                        throw new ApiError(400, "validation__invalid_param", "Mobile is not valid", "mobile");
                    DateTime birthDate;
                    if (!string.IsNullOrEmpty(s("birth_date")) && (!DateTime.TryParseExact(s("birth_date"), "yyyy-MM-dd",
                        CultureInfo.InvariantCulture, DateTimeStyles.None, out birthDate) || birthDate > DateTime.Today.AddYears(-18)))
                        throw new ApiError(400, "validation__invalid_param", "Birth date is not valid", "birth_date");
                    user.FirstName = s("first_name"); user.LastName = s("last_name"); user.MiddleName = s("middle_name");
                    user.BirthDate = s("birth_date"); user.Sex = body.Value<int?>("sex") ?? 0; user.Country = s("country");
                    user.City = s("city"); user.ZipCode = s("zip_code"); user.Address = s("address"); user.Mobile = mobile;
                    if (mobile.Length > 0 && !user.Mobiles.Contains(mobile))
                        user.Mobiles.Add(mobile);
                    return UserInfo(user);
                }
                case "/user/email":
                {
                    var email = s("email");
                    if (!IsEmail(email))
                        throw new ApiError(400, "validation__invalid_param", "Email is not valid", "email");
                    if (Users.Any(u => u != user && string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase)))
                        throw new ApiError(400, "validation__data_exists", "Email is already used", "email");
                    user.Email = email;
                    return new { };
                }
                case "/user/referrer":
                    if (string.IsNullOrEmpty(s("referrer")))
                        throw new ApiError(400, "validation__invalid_param", "Referrer is empty", "referrer");
                    user.Referral = s("referrer");
                    user.ReferralIsTransactionId = body.Value<bool?>("is_transaction_id") ?? false;
                    return new { };
                case "/user/transaction":
                    if (string.IsNullOrEmpty(s("transaction_id")))
                        throw new ApiError(400, "validation__invalid_param", "Transaction id is empty", "transaction_id");
                    user.TransactionId = s("transaction_id");
                    return new { };
                case "/user/bonuses":
                    return new
                    {
                        obtained = Bonuses.Where(b => b.Obtained).Select(BonusJson),
                        available = Bonuses.Where(b => !b.Obtained).Select(BonusJson),
                        popups = BonusPopups
                    };
                case "/game/bonus":
                    return SafePick(user, s("game"));
                case "/cashier/settings":
                {
                    var limits = Limits(s("type"));
                    return new
                    {
                        action = "/cashier/pay/" + s("type"),
                        deposit_range = new { currency = user.Currency, min = limits.Min, max = limits.Max },
                        cards = user.Cards,
                        mobiles = user.Mobiles
                    };
                }
                case "/cashier/history":
                {
                    var page = Math.Max(1, body.Value<int?>("page") ?? 1);
                    var mine = Payments.Where(p => p.Login == user.Login).OrderByDescending(p => p.Id).ToList();
                    return new
                    {
                        page = page, total = mine.Count,
                        items = mine.Skip((page - 1) * 10).Take(10).Select(p => new { id = p.Id, type = p.Type, sum = p.Sum, currency = p.Currency, status = p.Status, time = p.Time })
                    };
                }
                case "/cashier/lasterror":
                {
                    string message;
                    user.LastBillingError.TryGetValue(s("type") ?? string.Empty, out message);
                    return new { message = message };
                }
            }
            if (path.StartsWith("/cashier/pay/"))
                return Pay(user, path.Substring("/cashier/pay/".Length), body, s);
            throw new ApiError(404, "not_found", "Unknown method " + path);
        }

        private object Pay(User user, string type, JObject body, Func<string, string> s)
        {
            var limits = Limits(type);
            var sum = body.Value<int?>("sum") ?? 0;
            if (sum < limits.Min || sum > limits.Max)
                throw new ApiError(400, "validation__invalid_param", string.Format("Sum must be from {0} to {1}", limits.Min, limits.Max), "sum");
            if (s("currency") != user.Currency)
                throw new ApiError(400, "validation__invalid_param", "Currency is not valid", "currency");
            var payment = new Payment { Id = nextId++, Login = user.Login, Type = type, Sum = sum, Currency = user.Currency,
                Status = "pending", Time = DateTimeOffset.UtcNow.ToUnixTimeSeconds() };

            if (type == "cc")
            {
                payment.Card = s("card");
                if (payment.Card != null && !user.Cards.Contains(payment.Card))
                    throw new ApiError(400, "validation__invalid_param", "Card is not found", "card");
                Payments.Add(payment);
                if (payment.Card == null)
                    return new { link = string.Format("http://127.0.0.1:{0}/pay/{1}", Port, payment.Id) };
                // A saved card is charged at once (rebill): no payment page.
                payment.Status = "ok";
                user.Balance += sum;
                return new { };
            }

            payment.Number = s("number");
            payment.SaveNumber = body.Value<bool?>("save_number") ?? false;
            if (payment.Number == null || !Regex.IsMatch(payment.Number, @"^\d{10,15}$"))
                throw new ApiError(400, "validation__invalid_param", "Phone number is not valid", "number");
            if (payment.SaveNumber && !user.Mobiles.Contains(payment.Number))
                user.Mobiles.Add(payment.Number);
            Payments.Add(payment);
            return new { };
        }

        private object SafePick(User user, string game)
        {
            if (game != "safe")
                throw new ApiError(400, "validation__invalid_param", "Unknown game", "game");
            if (user.SafeLives <= 0)
            {
                user.SafeLives = 3;
                user.SafeHivesLeft = 5;
            }
            int coef = 0;
            bool door = false;
            // The hives left hide as many bees as lives are left, so a round ends (lives 0) at the
            // latest with its last hive; a door game ends it too.
            if (Random.Next(user.SafeHivesLeft--) < user.SafeLives)
                user.SafeLives--;
            else
            {
                coef = Random.Next(2, 11);
                door = Random.Next(100) < 15;
                if (door)
                    user.SafeLives = 0;
            }
            return new { score = coef * 10.0, coef = coef, start_door_game = door, lives = user.SafeLives };
        }

        private DepositLimits Limits(string type)
        {
            DepositLimits limits;
            if (type == null || !Cashier.TryGetValue(type, out limits))
                throw new ApiError(400, "validation__invalid_param", "Unknown payment type", "type");
            return limits;
        }

        private static object BonusJson(Bonus b)
        {
            long? left = b.EndsAt.HasValue ? Math.Max(0, b.EndsAt.Value - DateTimeOffset.UtcNow.ToUnixTimeSeconds()) : (long?)null;
            return new
            {
                sysname = b.SysName, name = b.Name, sum = b.Sum, date = b.EndsAt, min_dep_sum = b.MinDepSum,
                max_dep_sum = b.MaxDepSum, progress = b.Progress, link = b.Link, left_seconds = left
            };
        }

        private static object UserInfo(User user)
        {
            return new
            {
                profile = new
                {
                    fake_name = user.FakeName,
                    contact = new { email = IsEmail(user.Email) ? user.Email : null, mobile = user.Mobile },
                    first_name = user.FirstName, last_name = user.LastName, middle_name = user.MiddleName,
                    birth_date = user.BirthDate, sex = user.Sex, country = user.Country, city = user.City,
                    zip_code = user.ZipCode, address = user.Address
                },
                level = new { sysname = user.Level },
                balance = user.Balance,
                currency = user.Currency
            };
        }

        private object SignIn(User user, HttpListenerResponse response)
        {
            var token = NewKey();
            Sessions[token] = user.Login;
            response.AppendHeader("Set-Cookie", "sid=" + token + "; Path=/");
            return new { login = user.Login, fkey = user.FKey };
        }

        private User CurrentUser(HttpListenerRequest request, bool required)
        {
            var cookie = request.Cookies["sid"];
            string login;
            var user = cookie != null && Sessions.TryGetValue(cookie.Value, out login) ? FindUser(login) : null;
            if (user == null && required)
                throw new ApiError(401, "user__unauthorized", "Not logged in");
            if (user != null)
                CheckAccess(user);
            return user;
        }

        private static void CheckAccess(User user)
        {
            if (user.AccessDenied)
                throw new ApiError(403, "access_denied", "Access is denied for your account");
            if (user.Banned)
                throw new ApiError(403, "banned", user.BanReason);
        }

        private static bool IsEmail(string email)
        {
            return email != null && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        private string NewKey()
        {
            var bytes = new byte[16];
            Random.NextBytes(bytes);
            return string.Concat(bytes.Select(b => b.ToString("x2")));
        }
    }
}
