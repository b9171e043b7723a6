using Newtonsoft.Json;

namespace Core.Server.Request
{
    /// <summary>
    /// A call to the game server: posted as JSON to the API domain + Path.
    /// </summary>
    public abstract class BaseRequest
    {
        [JsonIgnore]
        public string Path { get; protected set; }

        protected BaseRequest(string path)
        {
            Path = path;
        }

        public virtual string ToJson()
        {
            return JsonConvert.SerializeObject(this, ServerHelper.jsonSettings);
        }
    }

    /// <summary>
    /// A request whose body is any object (the named ServerHelper calls use it).
    /// </summary>
    public class ApiRequest : BaseRequest
    {
        private readonly object body;

        public ApiRequest(string path, object body = null) : base(path)
        {
            this.body = body;
        }

        public override string ToJson()
        {
            return JsonConvert.SerializeObject(body ?? new object(), ServerHelper.jsonSettings);
        }
    }

    public class FastLoginRequest : BaseRequest
    {
        public FastLoginRequest() : base("/user/fastlogin") { }

        [JsonProperty("fkey")]
        public string FKey { get; set; }

        [JsonProperty("login")]
        public string Login { get; set; }
    }

    public class LoginRequest : BaseRequest
    {
        public LoginRequest() : base("/user/login") { }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("udid")]
        public string Udid { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }
    }

    public class RegisterRequest : BaseRequest
    {
        public RegisterRequest() : base("/user/register") { }

        [JsonProperty("udid")]
        public string Udid { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("referral")]
        public string Referral { get; set; }

        [JsonProperty("transaction_id")]
        public string TransactionId { get; set; }

        [JsonProperty("tr")]
        public string Tr { get; set; }
    }

    public class SkinRequest : BaseRequest
    {
        public SkinRequest(string deviceIdentifier) : base("/user/skin")
        {
            Udid = deviceIdentifier;
        }

        [JsonProperty("udid")]
        public string Udid { get; set; }
    }

    public class RestorePasswordRequest : BaseRequest
    {
        public RestorePasswordRequest() : base("/user/restore") { }

        /// <summary>E-mail or device id of the account.</summary>
        [JsonProperty("email")]
        public string Email { get; set; }
    }

    /// <summary>
    /// Card deposit; the path is the Action of the cashier settings.
    /// </summary>
    public class CashierPayCardRequest : BaseRequest
    {
        public CashierPayCardRequest(string action) : base(action) { }

        /// <summary>Saved card to charge; null for a new card.</summary>
        [JsonProperty("card")]
        public string Card { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; }

        [JsonProperty("sum")]
        public int Sum { get; set; }
    }

    /// <summary>
    /// Mobile or QIWI deposit; the path is the Action of the cashier settings.
    /// </summary>
    public class CashierPayMobileRequest : BaseRequest
    {
        public CashierPayMobileRequest(string action) : base(action) { }

        [JsonProperty("number")]
        public string Number { get; set; }

        [JsonProperty("sum")]
        public int Sum { get; set; }

        [JsonProperty("save_number")]
        public bool SaveNumber { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; }
    }
}
