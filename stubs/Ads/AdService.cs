// Stand-in for the ad SDK behind Sony.Advertising: initialised at once; a rewarded video is ready
// when the device has network; a played video is blank and ends watched after a few seconds of
// game time; the GDPR consent dialog completes with no consent given.
using System;
using System.Collections;
using UnityEngine;

namespace Sony
{
    public class AdService : MonoBehaviour
    {
        public const float VideoSeconds = 3f;

        public bool IsInitialized { get; private set; }

        private void Awake()
        {
            IsInitialized = true;
        }

        public void RequestVideo(Enum placement, Action<bool> onLoaded)
        {
            onLoaded(Application.internetReachability != NetworkReachability.NotReachable);
        }

        public void PlayVideo(Enum placement, Action<bool> onFinished)
        {
            Debug.Log("Rewarded video playing for " + placement);
            StartCoroutine(PlayRoutine(onFinished));
        }

        private static IEnumerator PlayRoutine(Action<bool> onFinished)
        {
            yield return new WaitForSeconds(VideoSeconds);
            onFinished(true);
        }

        public void ShowGdprConsentDialog(Action onFailed, Action<bool> onCompleted)
        {
            Debug.Log("GDPR consent dialog: no consent given");
            onCompleted(false);
        }
    }
}
