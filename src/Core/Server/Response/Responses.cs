using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Core.Server.Response
{
    /// <summary>
    /// Reply envelope of the game server: {"data":{…},"ttl":0,"state":200}.
    /// </summary>
    public class JsonDataResponse<T>
    {
        [JsonProperty("data")]
        public T Data { get; set; }

        [JsonProperty("state")]
        public int State { get; set; }

        [JsonProperty("ttl")]
        public long Ttl { get; set; }
    }

    /// <summary>
    /// One error of a failed reply: a code and a readable message.
    /// </summary>
    public class ErrorEntry
    {
        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }
    }

    /// <summary>
    /// The error part of a failed reply: {"state":400,"errors":[{"code","message"}],"validation":{"field":{"message"}}}.
    /// State 0 with no codes means the server could not be reached.
    /// </summary>
    public class ErrorData
    {
        [JsonProperty("state")]
        public int State { get; set; }

        [JsonProperty("errors")]
        public List<ErrorEntry> Errors { get; set; }

        /// <summary>
        /// Validation messages by field name; null when there are none.
        /// </summary>
        [JsonProperty("validation")]
        public Dictionary<string, ErrorEntry> ValidationErrDesc { get; set; }

        public bool ContainCode(params string[] codes)
        {
            return Errors != null && codes != null && Errors.Any(e => codes.Contains(e.Code));
        }

        public bool ContainMessage(string message)
        {
            return getAllMessage().Contains(message);
        }

        public ErrorEntry GetErrorByCode(string code)
        {
            return Errors == null ? null : Errors.FirstOrDefault(e => e.Code == code);
        }

        public List<string> getAllMessage()
        {
            var messages = new List<string>();
            if (Errors != null)
                messages.AddRange(Errors.Select(e => e.Message));
            if (ValidationErrDesc != null)
                messages.AddRange(ValidationErrDesc.Values.Select(e => e.Message));
            return messages.Where(m => !string.IsNullOrEmpty(m)).Distinct().ToList();
        }

        public override string ToString()
        {
            var codes = Errors == null ? string.Empty : string.Join(",", Errors.Select(e => e.Code));
            return string.Format("ErrorData state: {0}, codes: [{1}], messages: [{2}]", State, codes, string.Join("; ", getAllMessage()));
        }
    }

    /// <summary>
    /// Reply to a password restore; nothing in it is read.
    /// </summary>
    public class PasswordResponse
    {
    }
}
