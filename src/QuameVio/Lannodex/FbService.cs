/*
 * Wraps the Facebook SDK behind a singleton created on first access. Creating it calls FB.Init
 * and, if the SDK already reports a login, requests the friend list. The friend list is refilled
 * asynchronously from the me/friends Graph call and emptied on logout. Hearts sent are recorded
 * per friend in PlayerPrefs under the server date, which limits each friend to one heart a day.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using Newtonsoft.Json.Linq;
using QuameVio.Frameworks.Localization;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// The game's Facebook session, over the Facebook SDK. The SDK starts with the service. A login
    /// ends with one of LoginSuccessEvent, LoginFailedEvent or LoginCancelledEvent. The friends are
    /// loaded on sign-in.
    /// </summary>
    public class FbService
    {
        private const string HeartSentDayKeyPrefix = "FbService.heartSentDay.";

        private static FbService s_instance;

        private FbService()
        {
            // Friends are requested here only if the SDK already reports a login; otherwise they
            // wait for a successful Login.
            FB.Init();
            if (IsLoggedIn)
            {
                GetFriends();
            }
        }

        public static FbService instance
        {
            // The SDK is initialised at this first access, not earlier.
            get { return s_instance ?? (s_instance = new FbService()); }
        }

        public event Action LoginSuccessEvent;
        public event Action<string> LoginFailedEvent;
        public event Action LoginCancelledEvent;

        public bool IsInitialized
        {
            get { return FB.IsInitialized; }
        }

        public bool IsLoggedIn
        {
            get { return FB.IsLoggedIn; }
        }

        /// <summary>The signed-in player's friends: id to name.</summary>
        public Dictionary<string, string> Friends { get; } = new Dictionary<string, string>();

        public bool DidGetFriendsRun { get; private set; }

        /// <summary>
        /// Server time is used instead of the device clock; the date changes to a new string each
        /// day, which lifts the one-heart limit.
        /// </summary>
        private static string Today
        {
            get { return ServerTime.GetCurrentServerDateTime().ToString("yyyy-MM-dd"); }
        }

        /// <summary>The signed-in user's Facebook id, or null.</summary>
        public string UserID
        {
            get { return AccessToken.CurrentAccessToken != null ? AccessToken.CurrentAccessToken.UserId : null; }
        }

        public void Login(string[] permissions)
        {
            FB.LogInWithReadPermissions(permissions, HandleLoginResult);
        }

        private void HandleLoginResult(ILoginResult result)
        {
            // A cancel is reported even if there is an error. Otherwise, an error or a missing
            // access token counts as a failure, and the error text, which may be null or empty, is
            // passed on.
            if (result.Cancelled)
            {
                if (LoginCancelledEvent != null)
                {
                    LoginCancelledEvent();
                }
            }
            else if (!string.IsNullOrEmpty(result.Error) || result.AccessToken == null)
            {
                if (LoginFailedEvent != null)
                {
                    LoginFailedEvent(result.Error);
                }
            }
            else
            {
                // The friends request only starts here and completes later, so success listeners
                // may still see an empty Friends list.
                GetFriends();
                if (LoginSuccessEvent != null)
                {
                    LoginSuccessEvent();
                }
            }
        }

        public void LogOut()
        {
            // Clears local friend state, so DidGetFriendsRun stays false until the next successful
            // fetch.
            FB.LogOut();
            Friends.Clear();
            DidGetFriendsRun = false;
        }

        private void GetFriends()
        {
            FB.API("me/friends", HttpMethod.GET, result =>
            {
                Friends.Clear();
                // The list is cleared before the error check, so a failed call leaves it empty
                // with DidGetFriendsRun false.
                DidGetFriendsRun = string.IsNullOrEmpty(result.Error);
                if (DidGetFriendsRun)
                {
                    // Each entry of the response's data array maps its id to its name; a repeated
                    // id keeps the last name.
                    foreach (JToken friend in JObject.Parse(result.RawResult)["data"])
                    {
                        Friends[(string)friend["id"]] = (string)friend["name"];
                    }
                }
            });
        }

        public void GetProfilePicture(string facebookId, Action<string, Texture2D> callback)
        {
            // The id is handed back with the texture, so one handler can serve several requests;
            // the texture is whatever the SDK result holds.
            FB.API(facebookId + "/picture?type=square", HttpMethod.GET, result => callback(facebookId, result.Texture));
        }

        /// <summary>A friend can be sent one heart a day (UTC).</summary>
        public bool CanSendLifeToFriend(string facebookId)
        {
            // A friend who was never sent a heart has no stored date, so the comparison with today
            // is true.
            return PlayerPrefs.GetString(HeartSentDayKeyPrefix + facebookId, null) != Today;
        }

        /// <summary>Sends a heart to each of these friends in one request; each one sent counts for today.</summary>
        public void SendHeartsToListOfFriends(List<string> facebookIds, FacebookDelegate<IAppRequestResult> callback)
        {
            FB.AppRequest(Localization.GetText("Send_Hearts_Message"), facebookIds, "sendHeart", Localization.GetText("Send_Hearts_Title"), result =>
            {
                // Only on success are the recipients listed in result.To stamped with today; on an
                // error none are, and the callback still runs.
                foreach (string facebookId in string.IsNullOrEmpty(result.Error) ? result.To : new string[0])
                {
                    PlayerPrefs.SetString(HeartSentDayKeyPrefix + facebookId, Today);
                }
                callback(result);
            });
        }

        /// <summary>Asks the player's friends for hearts, through a request to the friends they pick.</summary>
        public void AskFriendsForHearts()
        {
            // With no recipient list, the SDK's request dialog lets the player choose friends;
            // there is no callback and nothing is recorded.
            FB.AppRequest(Localization.GetText("Ask_Hearts_Message"), null, "askHeart", Localization.GetText("Ask_Hearts_Title"), null);
        }
    }
}
