/*
 * Sends every call to the game API and turns the reply into shared state. A named call builds an
 * ApiRequest from an endpoint path and an optional body, and SendRequest posts it. ParseReply
 * splits the reply into either a typed data object or an ErrorData. On success the call's lambda
 * copies the data into the shared singletons (SessionData.Instance, BonusDataHelper.Instance,
 * GameState.BonusGame) before the caller's callback runs. Fetch is the common path for loaders
 * that report only completion, so their callers can tell failure from success only by the state
 * staying unchanged. Get and Download skip the envelope and judge the reply by its HTTP status
 * alone.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using BestHTTP;
using Core.Server;
using Core.Server.Entity;
using Core.Server.Request;
using Core.Server.Response;
using Core.Server.Response.User;
using Core.Server.Response.Сashier;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnitySlot;

/// <summary>
/// Talks to the game server: every call is a JSON POST to the API domain, answered with the
/// envelope {"data":…,"ttl":0,"state":200}; any other state carries an ErrorData. The named calls
/// fill the session (and the bonus helper / game state) before their callback runs. Callbacks
/// come on the frame loop.
/// </summary>
public static class ServerHelper
{
    /// <summary>
    /// Used by every deserialization here: a JSON null leaves a member at its initializer value
    /// instead of overwriting it, and reply fields with no matching member are skipped instead of
    /// raising an error.
    /// </summary>
    public static JsonSerializerSettings jsonSettings = new JsonSerializerSettings
    {
        NullValueHandling = NullValueHandling.Ignore,
        MissingMemberHandling = MissingMemberHandling.Ignore
    };

    /// <summary>
    /// A new serializer is built on every access, so a change to the public jsonSettings applies
    /// from the next parse on.
    /// </summary>
    private static JsonSerializer Serializer
    {
        get { return JsonSerializer.Create(jsonSettings); }
    }

    /// <summary>
    /// T is the type the envelope's data member is read into; either callback may be null and is
    /// then skipped.
    /// </summary>
    public static void SendRequest<T>(BaseRequest request, Action<T> onSuccess, Action<ErrorData> onError)
    {
        // Plain concatenation with no separator inserted, and the domain is read from the session
        // at send time, so a domain change affects only requests sent after it.
        var url = SessionData.Instance.CurrentDomain + request.Path;
        var body = request.ToJson();
        var name = request.GetType().Name + " " + request.Path;
        LogUtil.D(string.Format("[ServerHelper] {0} => {1}", request.GetType().Name, url));

        var http = new HTTPRequest(new Uri(url), HTTPMethods.Post, (req, response) =>
        {
            T data;
            // ParseReply decides the outcome: it returns null with data filled, or an ErrorData
            // with data left at default(T).
            var error = ParseReply(response, out data);
            if (error != null)
            {
                LogUtil.D(string.Format("[ServerHelper] {0} failed: {1}", name, error));
                if (onError != null)
                    onError(error);
                return;
            }

            if (onSuccess != null)
                onSuccess(data);
        });
        // The body is sent as the UTF-8 bytes of the request's JSON, and the JSON content type is
        // set with it.
        http.RawData = Encoding.UTF8.GetBytes(body);
        http.SetHeader("Content-Type", "application/json");
        http.Send();
    }

    /// <summary>
    /// Returns null on success. Getting no response at all gives State 0, and an unreadable body
    /// gives the HTTP status. An envelope with a state other than 200 becomes its own ErrorData
    /// with that state, e.g. {"state":401,…} gives an ErrorData with State 401.
    /// </summary>
    private static ErrorData ParseReply<T>(HTTPResponse response, out T data)
    {
        data = default(T);
        if (response == null)
            return new ErrorData { State = 0 };

        try
        {
            var envelope = JObject.Parse(response.DataAsText);
            // When the envelope has no state member, the HTTP status is used instead, so a 200
            // reply without a state still counts as success.
            var state = envelope.Value<int?>("state") ?? response.StatusCode;
            if (state != 200)
            {
                var error = envelope.ToObject<ErrorData>(Serializer);
                error.State = state;
                // An empty validation map is dropped, so callers can test ValidationErrDesc for
                // null alone to know whether field errors came.
                if (error.ValidationErrDesc != null && error.ValidationErrDesc.Count == 0)
                    error.ValidationErrDesc = null;
                return error;
            }

            var token = envelope["data"];
            // A missing or null data member is read as an empty object, so calls with no payload
            // still reach onSuccess with a default-filled T rather than null.
            if (token == null || token.Type == JTokenType.Null)
                token = new JObject();
            data = token.ToObject<T>(Serializer);
            return null;
        }
        catch (JsonException e)
        {
            LogUtil.D("[ServerHelper] unreadable reply: " + e.Message);
            // The HTTP status becomes the state, so a 200 reply whose body is not a JSON object
            // produces an error object with State 200.
            return new ErrorData { State = response.StatusCode };
        }
    }

    /// <summary>
    /// GET of an absolute URL; success is a 2xx status.
    /// </summary>
    internal static void Get(string url, Action<HTTPResponse> onSuccess, Action<HTTPResponse> onError)
    {
        LogUtil.D("[ServerHelper] GET " + url);
        new HTTPRequest(new Uri(url), HTTPMethods.Get, (req, response) =>
        {
            // A missing response (no reply at all) goes to onError as null, so onError must accept
            // null; both callbacks are invoked without a null check, so callers must pass both.
            if (response != null && response.StatusCode >= 200 && response.StatusCode < 300)
                onSuccess(response);
            else
                onError(response);
        }).Send();
    }

    public static void Download(string url, Action<byte[]> onSuccess, Action onError)
    {
        // onSuccess is required and gets the raw body bytes of a 2xx reply; onError may be null
        // and learns nothing about the failure.
        Get(url, response => onSuccess(response.Data), response => Call(onError));
    }

    /// <summary>
    /// Invokes an optional callback; null is a no-op.
    /// </summary>
    private static void Call(Action action)
    {
        if (action != null)
            action();
    }

    /// <summary>
    /// Runs an API call whose callback comes after the attempt either way; the session is
    /// changed only on success.
    /// </summary>
    private static void Fetch(string path, object body, Action<JObject> fill, Action done)
    {
        // fill runs before done, so done sees the updated state; if fill throws, done is not
        // called.
        SendRequest<JObject>(new ApiRequest(path, body), data =>
        {
            fill(data);
            Call(done);
        }, error => Call(done));
    }

    // ********** User ********** //

    public static void LoadUserData(Action done)
    {
        GetUserInfo(done);
    }

    public static void GetUserInfo(Action done)
    {
        // The data is read as UserData and copied into the session by FillUserData.
        Fetch("/user/info", null, data => FillUserData(data.ToObject<UserData>(Serializer)), done);
    }

    public static void GetBalance(Action done)
    {
        Fetch("/user/balance", null, data =>
        {
            // The balance goes to the session itself while the currency goes to the user record;
            // session.UserData must already exist, as it is dereferenced without a check.
            var session = SessionData.Instance;
            session.Balance = data.Value<double>("balance");
            session.UserData.Currency = data.Value<string>("currency");
        }, done);
    }

    /// <summary>
    /// Copies the server's user record into session.UserData and flattens the profile into the
    /// session's editing fields, which SaveUserData later sends back. A missing profile, contact or
    /// level becomes an empty object, so the lines below find objects rather than null.
    /// </summary>
    private static void FillUserData(UserData data)
    {
        var session = SessionData.Instance;
        var user = session.UserData;
        user.Profile = data.Profile ?? new Profile();
        if (user.Profile.UserContact == null)
            user.Profile.UserContact = new UserContact();
        user.Level = data.Level ?? new Level();
        user.Balance = data.Balance;
        user.Currency = data.Currency;

        var profile = user.Profile;
        session.FirstName = profile.FirstName;
        session.LastName = profile.LastName;
        session.MiddleName = profile.MiddleName;
        session.Sex = profile.Sex;
        session.Country = profile.Country;
        session.City = profile.City;
        session.ZipCode = profile.ZipCode;
        session.Address = profile.Address;
        session.Mobile = profile.UserContact.Mobile;
        DateTime birthDate;
        // The server's yyyy-MM-dd text becomes a DateTime, e.g. "1990-04-07" gives 7 April 1990; a
        // null, empty or differently formatted value gives null instead of throwing.
        session.BirthDate = DateTime.TryParseExact(profile.BirthDate, "yyyy-MM-dd", CultureInfo.InvariantCulture,
            DateTimeStyles.None, out birthDate) ? birthDate : (DateTime?)null;
    }

    /// <summary>
    /// Sends the session's profile fields; the server answers with the saved user data.
    /// </summary>
    public static void SaveUserData(Action onSuccess, Action<ErrorData> onError)
    {
        var session = SessionData.Instance;
        // Keys are the server's snake_case names. The date uses the same yyyy-MM-dd form that
        // FillUserData parses, so a saved date round-trips, and a null BirthDate puts null in the
        // body.
        var body = new Dictionary<string, object>
        {
            { "first_name", session.FirstName },
            { "last_name", session.LastName },
            { "middle_name", session.MiddleName },
            { "birth_date", session.BirthDate.HasValue ? session.BirthDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : null },
            { "sex", session.Sex },
            { "country", session.Country },
            { "city", session.City },
            { "mobile", session.Mobile },
            { "zip_code", session.ZipCode },
            { "address", session.Address }
        };
        SendRequest<UserData>(new ApiRequest("/user/save", body), data =>
        {
            // The reply refreshes the session from what the server stored, replacing the locally
            // edited fields.
            FillUserData(data);
            Call(onSuccess);
        }, onError);
    }

    public static void ChangeEmail(string email, Action onSuccess, Action<ErrorData> onError)
    {
        SendRequest<JObject>(new ApiRequest("/user/email", new { email = email }), data =>
        {
            // The session's e-mail changes only after the server accepts it, and the reply's data
            // is ignored. Profile and UserContact must exist, which FillUserData ensures after a
            // successful GetUserInfo.
            SessionData.Instance.UserData.Profile.UserContact.Email = email;
            Call(onSuccess);
        }, onError);
    }

    public static void ChangeReferrer(string referrer, bool isTransactionId, Action<bool> done)
    {
        // done is required and gets only true or false; the error details are dropped. The same
        // holds for ChangeTransactionId and PingServer.
        SendRequest<JObject>(new ApiRequest("/user/referrer", new { referrer = referrer, is_transaction_id = isTransactionId }),
            data => done(true), error => done(false));
    }

    public static void ChangeTransactionId(string transactionId, Action<bool> done)
    {
        SendRequest<JObject>(new ApiRequest("/user/transaction", new { transaction_id = transactionId }),
            data => done(true), error => done(false));
    }

    public static void SendSupportRequest(string name, string email, string subject, string message, Action onSuccess, Action onError)
    {
        SendRequest<JObject>(new ApiRequest("/support", new { name = name, email = email, subject = subject, message = message }),
            data => Call(onSuccess), error => Call(onError));
    }

    public static void PingServer(Action<bool> done)
    {
        // Any error, including no reply at all, reports false.
        SendRequest<JObject>(new ApiRequest("/ping"), data => done(true), error => done(false));
    }

    // ********** Bonuses ********** //

    /// <summary>
    /// Fills session.UserBonuses, the available list of BonusDataHelper and the pop-up settings
    /// in session.BonusPopups. done may be null.
    /// </summary>
    public static void GetBonuses(Action done)
    {
        Fetch("/user/bonuses", null, data =>
        {
            var session = SessionData.Instance;
            var bonuses = data.ToObject<BonusData>(Serializer);
            session.UserBonuses = bonuses;

            var helper = BonusDataHelper.Instance;
            // The list is cleared first, so bonuses missing from this reply do not linger.
            helper.ClearAvailableBonuses();
            helper.GetAvailableBonuses().AddRange(bonuses.AvailableBonuses);

            var popups = data["popups"] as JObject;
            // Cleared even when the reply has no popups member, so pop-ups from an earlier reply
            // go away.
            session.BonusPopups.Clear();
            if (popups != null)
            {
                // Only object-valued entries become a BonusInfo, keyed by the property name; e.g.
                // {"vip":{…},"x":5} gives one entry, vip.
                foreach (var popup in popups.Properties().Where(p => p.Value is JObject))
                    session.BonusPopups[popup.Name] = new BonusInfo(popup.Name, (JObject)popup.Value);
            }
        }, done);
    }

    /// <summary>
    /// One pick of a bonus game: the server's result goes into GameState.BonusGame.
    /// </summary>
    public static void SafeBonusGame(Action onSuccess, Action onInternalError, string game)
    {
        SendRequest<JObject>(new ApiRequest("/game/bonus", new { game = game }), data =>
        {
            // Every field of BonusGame is overwritten from the reply; onInternalError gets no
            // error detail.
            var bonusGame = GameState.BonusGame;
            bonusGame.Score = data.Value<double>("score");
            bonusGame.Coef = data.Value<int>("coef");
            bonusGame.StartDoorGame = data.Value<bool>("start_door_game");
            bonusGame.Lives = data.Value<int>("lives");
            Call(onSuccess);
        }, error => Call(onInternalError));
    }

    // ********** Cashier ********** //

    /// <summary>
    /// Fills CashierSettingsDictionary[payTypeAbbr] and the saved cards and mobiles.
    /// </summary>
    public static void GetCashierSettings(string payTypeAbbr, Action done)
    {
        Fetch("/cashier/settings", new { type = payTypeAbbr }, data =>
        {
            var session = SessionData.Instance;
            // Settings are stored per payment type, so those of other types stay, whereas cards
            // and mobiles are replaced as a whole on each call, whatever type asked.
            session.CashierSettingsDictionary[payTypeAbbr] = data.ToObject<CashierSettingData>(Serializer);
            session.RebillCards = ToList(data["cards"]);
            // Mobiles is reset to empty before AddMobile adds each number, so it holds only this
            // reply's numbers.
            session.Mobiles = new string[0];
            ToList(data["mobiles"]).ForEach(session.AddMobile);
        }, done);
    }

    private static List<string> ToList(JToken token)
    {
        // A missing member, or one that is not an array, gives an empty list; e.g. null or "none"
        // gives [].
        return token is JArray ? token.ToObject<List<string>>() : new List<string>();
    }

    public static void CashierFullHistory(int page, Action done)
    {
        // The history reply is read and discarded; only done signals that the call finished.
        Fetch("/cashier/history", new { page = page }, data => { }, done);
    }

    /// <summary>
    /// Calls back with the reason of the last failed payment of this type, or null.
    /// </summary>
    public static void GetLastBillingError(string payTypeAbbr, Action<string> done)
    {
        // A failed call also reports null, so null means either that no error is stored or that
        // the call failed.
        SendRequest<JObject>(new ApiRequest("/cashier/lasterror", new { type = payTypeAbbr }),
            data => done(data.Value<string>("message")), error => done(null));
    }
}
