/*
 * Provides a lazily made popup service whose camera and canvas persist across scenes. GetPopup
 * instantiates each popup once by name, caches it and leaves it hidden. The open methods move a
 * popup to the end of the open list and to the front of the canvas. Closing takes it off the list
 * and clears isOn.
 */
using System.Collections.Generic;
using System.Linq;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Popups
{
    /// <summary>
    /// Builds each popup once from its prefab in Resources/Popups, on the popup camera's canvas,
    /// which is kept across scenes. Open popups stack: the last opened is in front and is the
    /// active popup.
    /// </summary>
    public class NewPopupService : MonoBehaviour, IPopupService
    {
        private static NewPopupService s_instance;

        /// <summary>
        /// Every popup ever built, by name; nothing removes entries, so a second GetPopup returns
        /// the same instance.
        /// </summary>
        private readonly Dictionary<string, AnimatorPopup> m_popups = new Dictionary<string, AnimatorPopup>();
        /// <summary>
        /// In opening order; opening removes a popup first, so it appears at most once.
        /// </summary>
        private readonly List<AnimatorPopup> m_openPopups = new List<AnimatorPopup>();
        private GameObject m_loadingIndicator;
        private Transform m_canvas;

        public static NewPopupService Instance
        {
            get
            {
                if (s_instance == null)
                {
                    // Awake runs as the component is added, building the camera and canvas before
                    // the first caller gets the instance.
                    s_instance = PersistentObject.Create<NewPopupService>("PopupService");
                }
                return s_instance;
            }
        }

        /// <summary>The camera the popups are drawn with.</summary>
        public Camera PopupupCamera { get; private set; }

        /// <summary>Shows a loading indicator over the popups while something outside the game answers.</summary>
        public bool LoadingIndicatorVisible
        {
            get { return m_loadingIndicator.activeSelf; }
            set { m_loadingIndicator.SetActive(value); }
        }

        private void Awake()
        {
            var popupCamera = new GameObject("PopupCamera");
            // The camera is its own root object, so it needs its own DontDestroyOnLoad; the canvas
            // and loading indicator under it persist with it.
            DontDestroyOnLoad(popupCamera);
            PopupupCamera = popupCamera.AddComponent<Camera>();
            m_canvas = new GameObject("Canvas", typeof(Canvas)).transform;
            m_canvas.SetParent(popupCamera.transform, false);
            m_loadingIndicator = new GameObject("LoadingIndicator");
            m_loadingIndicator.transform.SetParent(m_canvas, false);
            m_loadingIndicator.SetActive(false);
        }

        public AnimatorPopup activePopup
        {
            get { return m_openPopups.LastOrDefault(); }
        }

        public bool isTransitioning
        {
            // Counts every cached popup, closed ones still animating out included.
            get { return m_popups.Values.Any(p => p.isTransitioningIn || p.isTransitioningOut); }
        }

        public Transform attachPoint
        {
            get { return m_canvas; }
        }

        public T GetPopup<T>(string popupName) where T : AnimatorPopup
        {
            AnimatorPopup popup;
            if (!m_popups.TryGetValue(popupName, out popup))
            {
                T prefab = Resources.Load<T>("Popups/" + popupName);
                if (prefab == null)
                {
                    LogIt.Error(this, "No popup prefab " + popupName);
                    return null;
                }
                // Made awake, then hidden until opened, so its callers can set it up first.
                popup = Instantiate(prefab, attachPoint);
                popup.name = popupName;
                popup.gameObject.SetActive(false);
                m_popups[popupName] = popup;
            }
            // A cached popup asked for as the wrong type logs an error and returns null; the
            // cached instance stays as it is.
            T typed = popup as T;
            if (typed == null)
            {
                LogIt.Error(this, popupName + " is a " + popup.GetType().Name + ", not a " + typeof(T).Name);
            }
            return typed;
        }

        public void OpenAndGoToFrontOfQueue(AnimatorPopup popup)
        {
            // Removing first moves an already open popup to the end instead of listing it twice.
            m_openPopups.Remove(popup);
            m_openPopups.Add(popup);
            popup.transform.SetAsLastSibling();
            popup.gameObject.SetActive(true);
            popup.isOn = true;
        }

        public void OpenAndCloseOthers(AnimatorPopup popup)
        {
            // Iterates a copy, since ClosePopup removes entries from m_openPopups.
            foreach (AnimatorPopup other in m_openPopups.Where(p => p != popup).ToArray())
            {
                ClosePopup(other);
            }
            OpenAndGoToFrontOfQueue(popup);
        }

        public void ClosePopup(AnimatorPopup popup)
        {
            if (popup == null)
            {
                return;
            }
            m_openPopups.Remove(popup);
            // Only isOn is cleared; the object stays active and cached.
            popup.isOn = false;
        }

        public void CloseAllPopups()
        {
            foreach (AnimatorPopup popup in m_openPopups.ToArray())
            {
                ClosePopup(popup);
            }
        }
    }
}
