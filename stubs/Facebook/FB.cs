// Stand-in for the Facebook SDK (sign-in): the user, with friends, is read from
// LANNODEX_HOME/facebook.json; without that file a login is cancelled. The session's access
// token is kept in PlayerPrefs, as the SDK keeps it on the device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        string RawResult { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public interface IShareResult : IResult
    {
    }

    public interface IAppRequestResult : IResult
    {
        IEnumerable<string> To { get; }
    }

    public interface IGraphResult : IResult
    {
        Texture2D Texture { get; }
    }

    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }

    public class AccessToken
    {
        internal AccessToken(string userId, IEnumerable<string> permissions)
        {
            UserId = userId;
            Permissions = permissions;
        }

        public string UserId { get; }
        public IEnumerable<string> Permissions { get; }

        public static AccessToken CurrentAccessToken
        {
            get
            {
                string userId = PlayerPrefs.GetString(FB.TokenKey, null);
                // The token is rebuilt from the stored user id alone, with no permissions, so
                // Permissions is empty after a reload, unlike the real SDK's token, which keeps
                // the permissions that were granted.
                return string.IsNullOrEmpty(userId) ? null : new AccessToken(userId, new string[0]);
            }
        }
    }

    public static class FB
    {
        internal const string TokenKey = "FB.accessToken";

        private sealed class AppRequestResult : IAppRequestResult
        {
            public string Error { get; set; }
            public bool Cancelled { get; set; }
            public string RawResult { get; set; }
            public IEnumerable<string> To { get; set; }
        }

        private sealed class GraphResult : IGraphResult
        {
            public string Error { get; set; }
            public bool Cancelled { get; set; }
            public string RawResult { get; set; }
            public Texture2D Texture { get; set; }
        }

        private sealed class LoginResult : ILoginResult
        {
            public string Error { get; set; }
            public bool Cancelled { get; set; }
            public string RawResult { get; set; }
            public AccessToken AccessToken { get; set; }
        }

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        /// <summary>The signed-in user of LANNODEX_HOME/facebook.json, or null when there is none.</summary>
        internal static JObject User
        {
            get
            {
                string file = Path.Combine(Player.Home, "facebook.json");
                return File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : null;
            }
        }

        public static void Init(InitDelegate onInitComplete = null)
        {
            // Initialization finishes at once and the callback runs before Init returns, whereas
            // the real SDK initializes asynchronously and calls back later.
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            JObject user = User;
            var result = new LoginResult();
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                result.Error = "No internet connection";
            }
            else if (user == null || string.IsNullOrEmpty((string)user["id"]))
            {
                result.Cancelled = true;
            }
            else
            {
                PlayerPrefs.SetString(TokenKey, (string)user["id"]);
                // Every requested permission is granted without a login dialog, whereas the real
                // SDK asks the user, who may grant fewer.
                result.AccessToken = new AccessToken((string)user["id"], permissions);
                result.RawResult = user.ToString();
            }
            Debug.Log("Facebook login: " + (result.Cancelled ? "cancelled" : result.Error ?? "signed in as " + result.AccessToken.UserId));
            callback?.Invoke(result);
        }

        public static void LogOut()
        {
            PlayerPrefs.DeleteKey(TokenKey);
        }

        /// <summary>
        /// A request to friends (to none named: the friend picker, where every friend of
        /// facebook.json is chosen); it is logged as sent.
        /// </summary>
        public static void AppRequest(string message, IEnumerable<string> to, string data, string title, FacebookDelegate<IAppRequestResult> callback)
        {
            var result = new AppRequestResult();
            JObject user = User;
            if (!IsLoggedIn || user == null)
            {
                result.Error = "Not signed in";
            }
            else
            {
                result.To = to ?? Friends(user).Select(friend => (string)friend["id"]).ToList();
                result.RawResult = string.Join(",", result.To);
                Debug.Log("Facebook request \"" + title + "\" (" + data + ") sent to " + result.RawResult + ": " + message);
            }
            callback?.Invoke(result);
        }

        /// <summary>
        /// A Graph API read: "me/friends" gives the friends of facebook.json ({"data": [{"id", "name"}]}),
        /// "ID/picture" a blank profile picture.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            var result = new GraphResult();
            JObject user = User;
            if (!IsLoggedIn || user == null)
            {
                result.Error = "Not signed in";
            }
            else if (query.Contains("/picture"))
            {
                // The method argument is ignored here and no picture is fetched, whereas the real
                // SDK sends the query to the Graph API with that method.
                result.Texture = new Texture2D(50, 50);
            }
            else
            {
                result.RawResult = new JObject { ["data"] = new JArray(Friends(user)) }.ToString();
            }
            callback?.Invoke(result);
        }

        /// <summary>The friends of facebook.json, each as {"id", "name"}; an entry that is an id alone is named by its id.</summary>
        private static IEnumerable<JToken> Friends(JObject user)
        {
            return ((JArray)user["friends"] ?? new JArray()).Select(friend => friend.Type == JTokenType.Object ? friend : new JObject { ["id"] = friend, ["name"] = friend });
        }

        /// <summary>An app event for Facebook's analytics; it is only logged.</summary>
        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            Debug.Log("Facebook app event: " + logEvent);
        }
    }
}
