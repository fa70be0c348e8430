using System;
using Facebook.Unity;
using QuameVio.Frameworks.Localization;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// The game's Facebook session, over the Facebook SDK. The SDK starts with the service. A login
    /// ends with one of LoginSuccessEvent, LoginFailedEvent or LoginCancelledEvent.
    /// </summary>
    public class FbService
    {
        private static FbService s_instance;

        private FbService()
        {
            FB.Init();
        }

        public static FbService instance
        {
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
            else if (LoginSuccessEvent != null)
            {
                LoginSuccessEvent();
            }
        }

        public void LogOut()
        {
            FB.LogOut();
        }

        /// <summary>Asks the player's friends for hearts, through a request to the friends they pick.</summary>
        public void AskFriendsForHearts()
        {
            FB.AppRequest(Localization.GetText("Ask_Hearts_Message"), null, "askHeart", Localization.GetText("Ask_Hearts_Title"), null);
        }
    }
}
