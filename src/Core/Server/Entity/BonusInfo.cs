/*
 * Describes one bonus promotion popup: its repeat interval, title, sum, pay type, messages, image
 * paths, per-image sums and localization. It is built either as an empty default or from a JSON
 * object. PrepareRandomImageUrl picks an image and keeps its relative path in Url, which
 * GetBonusSum then uses to find a sum for that image.
 */
using Core.Server.Entity.Game;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Core.Server.Entity
{
    public class BonusInfo : BaseBonusInfo
    {
        public BonusInfo() : base()
        {
            Name = string.Empty;
            Interval = 0;
            Title = string.Empty;
            Sum = 0;
            PayType = string.Empty;
            Messages = new List<string>();
            ImageUrls = new List<string>();
            Sums = new Dictionary<string, int>();
            LocalizationInfo = new BonusLocalizationInfo();
        }

        public BonusInfo(string name, JObject o)
        {
            Name = name;
            Interval = JsonUtil.GetInt(o, "interval");
            Title = JsonUtil.GetString(o, "title");
            Messages = JsonUtil.JarrayToList<string>(o, "messages");
            Sum = (int)JsonUtil.GetInt(o, "sum");
            PayType = JsonUtil.GetString(o, "payType");
            ImageUrls = JsonUtil.JarrayToList<string>(o, "imageUrls");
            // A missing "sums" key keeps an empty dictionary, and a missing localization_info key
            // leaves LocalizationInfo unassigned by this constructor.
            Sums = new Dictionary<string, int>();
            JObject sumsJson = JsonUtil.GetJObject(o, "sums");
            if (sumsJson != null)
            {
                Sums = JsonConvert.DeserializeObject<Dictionary<string, int>>(sumsJson.ToString());
            }
            if (JsonUtil.GetJObject(o, "localization_info") != null)
            {
                LocalizationInfo = JsonConvert.DeserializeObject<BonusLocalizationInfo>(JsonUtil.GetJObject(o, "localization_info").ToString());
            }
        }

        public string Url { get; set; }
        public Texture2D Image { get; set; }

        public string GetRandomMessage()
        {
            string message = string.Empty;

            if (Messages != null && Messages.Count > 0)
            {
                // Creates a new Random on each call. ToString also calls this method, so each log
                // line may show a different pick.
                System.Random random = new System.Random();
                int index = random.Next(Messages.Count);
                message = Messages[index];
            }
            return message;
        }

        /// <summary>
        /// Picks a random image path, formats additionalName into its {0} placeholder and keeps the
        /// result in Url. For example, "/img/{0}.png" with "_rus" becomes "/img/_rus.png". With no
        /// image paths the result is empty.
        /// </summary>
        public string PrepareRandomImageUrl(String additionalName = "")
        {
            string url = string.Empty;
            if (ImageUrls != null && ImageUrls.Count > 0)
            {
                System.Random random = new System.Random();
                int index = random.Next(ImageUrls.Count);
                url = ImageUrls[index];
            }
            // String.Format fills {0}; an empty name just removes the placeholder, and an empty
            // pick stays empty.
            Url = additionalName.Equals(String.IsNullOrEmpty(additionalName)) ? url : String.Format(url, additionalName);
            // Url keeps the relative path; only the returned value gets the fixed host prefix, and
            // an empty path returns empty.
            return String.IsNullOrEmpty(Url) ? Url : ("https://static.bonus-images.example" + Url);
        }

        public int GetBonusSum()
        {
            // Needs PrepareRandomImageUrl first, since Url is unset until then. "/img/_rus.png"
            // yields the key "_rus.png"; without a matching entry, the base Sum is used.
            string fileName = Url.Substring(Url.LastIndexOf("/") + 1);
            return Sums.ContainsKey(fileName) ? Sums[fileName] : Sum;
        }

        public override string ToString()
        {
            return string.Format("Name: {0}, Interval: {1}, Title: {2}, Sum: {3}, PayType: {4}, RandomMessage: {5}", Name, Interval, Title, Sum, PayType, GetRandomMessage());
        }

        public int GetRandomIndex()
        {
            int index = 0;
            if (Messages != null && Messages.Count > 0)
            {
                System.Random random = new System.Random();
                // Returns 0 both for the first message and when there are no messages.
                index = random.Next(0, Messages.Count);
            }
            return index;
        }
    }
}
