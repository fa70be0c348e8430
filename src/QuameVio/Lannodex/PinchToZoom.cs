/*
 * Scales a UI transform with a two-finger pinch. In each Update, a pinch with no popup open
 * multiplies m_targetScale by the change in finger distance relative to the average screen side.
 * The target is then kept between m_minScale and m_maxScale unless a zoom is forced. The
 * transform's uniform scale eases toward the target, and the scroll rect's normalized position is
 * kept within 0 to 1. ForceZoom pins the target until UnforceZoom or the move to gameplay clears
 * it. Zooming reports true when a pinch starts and false once every finger lifts.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using QuameVio.Popups;

namespace QuameVio.Lannodex
{
    public class PinchToZoom : MonoBehaviour
    {
        [SerializeField]
        private RectTransform m_transformToScale;

        [SerializeField]
        public StandaloneInputModule m_inputToDisable;

        [SerializeField]
        public ScrollRect m_scrollRectToDisable;

        [SerializeField]
        private CollectionHudManager m_collectionHudManager;

        [SerializeField]
        public float m_minScale = 1f;

        [SerializeField]
        public float m_maxScale = 3f;

        [SerializeField]
        public float m_scaleSpeedFactor = 3f;

        [SerializeField]
        private float m_targetScale;

        /// <summary>
        /// While true, touch input and the min/max clamp are skipped, though the final floor at
        /// m_minScale still applies.
        /// </summary>
        private bool m_forcingZoom = false;

        /// <summary>
        /// Null until a pinch frame has a previous distance, so the first frame only records one
        /// and the scale does not jump.
        /// </summary>
        private float? m_distanceLastFrame = null;

        public event Action<bool> Zooming;
        bool PinchToZoomActive = false;

        private IPopupService m_popupService { get { return NewPopupService.Instance; } }

        public float minScale
        {
            get { return m_minScale; }
            set { m_minScale = value; }
        }

        public float maxScale
        {
            get { return m_maxScale; }
            set { m_maxScale = value; }
        }

        public float targetScale
        {
            get { return m_targetScale; }
            set { m_targetScale = value; }
        }

        void OnEnable()
        {
            // Subscribes without a null check, so m_collectionHudManager must be assigned.
            m_collectionHudManager.GoingToGameplayStarted += HandleGoingToGameplayStarted;
        }

        void OnDisable()
        {
            if (m_collectionHudManager != null)
            {
                m_collectionHudManager.GoingToGameplayStarted -= HandleGoingToGameplayStarted;
            }
        }

        internal void ForceZoom(float forcedScale)
        {
            m_forcingZoom = true;
            m_targetScale = forcedScale;
        }

        public void UnforceZoom()
        {
            m_forcingZoom = false;
        }

        private void HandleGoingToGameplayStarted()
        {
            m_forcingZoom = false;
            // Halves the target but not below the minimum: with a minimum of 1, a target of 3
            // becomes 1.5 and 1.5 becomes 1.
            m_targetScale = Mathf.Max(.5f * m_targetScale, m_minScale);
        }

        void Update()
        {
            if (!m_forcingZoom)
            {
                if (Input.touchCount >= 2 && m_popupService.activePopup == null)
                {
                    if(!PinchToZoomActive)
                    {
                        PinchToZoomActive = true;
                        if(Zooming != null)
                            Zooming(true);
                    }
                    if (m_distanceLastFrame == null)
                    {
                        m_distanceLastFrame = GetDistanceBetweenTouches();
                    }
                    else
                    {
                        float? newDistance = GetDistanceBetweenTouches();
                        if (newDistance == null)
                        {
                            LogIt.Error("PinchToZoom", "null newDistance");
                            return;
                        }
                        if (m_distanceLastFrame != null)
                        {
                            float distanceChange = (float)(newDistance - m_distanceLastFrame);
                            // The sum is halved in integer math. On a 1920×1080 screen that gives
                            // 1500, so fingers spreading 150 px further multiply the target by
                            // 1.1.
                            float distanceChangeToScreenSize = distanceChange / ((Screen.width + Screen.height) / 2);

                            m_targetScale *= (1 + distanceChangeToScreenSize);
                            Debug.Log(Time.frameCount + " Multiplied localScale by " + (1 + distanceChangeToScreenSize).ToString() + ". It is now " + m_transformToScale.localScale.ToString());
                        }
                        m_distanceLastFrame = newDistance;
                    }
                }
                else
                {
                    m_distanceLastFrame = null;
                    // Going from two fingers to one resets the distance, but the pinch stays
                    // active until no finger remains.
                    if(Input.touchCount <= 0 && PinchToZoomActive)
                    {
                        PinchToZoomActive = false;
                        if (Zooming != null)
                            Zooming(false);
                    }
                }
            }

            if (minScale > maxScale)
            {
                if (!m_forcingZoom)
                {
                    LogIt.Error("PinchToZoom", "m_minScale should always be less than m_maxScale");
                    // With the bounds reversed, the target falls back to their midpoint, for
                    // example 2 for min 3 and max 1.
                    m_targetScale = .5f * (m_minScale + m_maxScale);
                }
            }
            else
            {
                if (!m_forcingZoom)
                {
                    m_targetScale = Mathf.Clamp(m_targetScale, m_minScale, m_maxScale);
                }
            }

            // The x component stands for the current scale. At speed 3 and 60 fps, each frame
            // closes 5% of the gap.
            float newScale = Mathf.Lerp(m_transformToScale.localScale.x, m_targetScale, m_scaleSpeedFactor * Time.deltaTime);
            Vector3 newLocalScale = newScale * Vector3.one;

            if (newLocalScale != m_transformToScale.localScale)
            {
                m_transformToScale.localScale = newScale * Vector3.one;

                m_scrollRectToDisable.velocity = new Vector2(.00001f, .000001f);
                // Forces a layout pass so the clamps below read positions computed for the new
                // scale.
                Canvas.ForceUpdateCanvases();

                m_scrollRectToDisable.horizontalNormalizedPosition = Mathf.Clamp(m_scrollRectToDisable.horizontalNormalizedPosition, 0f, 1f);
                m_scrollRectToDisable.verticalNormalizedPosition = Mathf.Clamp(m_scrollRectToDisable.verticalNormalizedPosition, 0f, 1f);
            }

            // Floors the target even during a forced zoom, while a forced scale above m_maxScale
            // is kept.
            m_targetScale = Mathf.Max(m_targetScale, m_minScale);
        }

        private float? GetDistanceBetweenTouches()
        {
            if (Input.touchCount < 2)
            {
                LogIt.Error("PinchToZoom", "Can only get distance between two touches.");
                return null;
            }

            Touch touchA = Input.GetTouch(0);
            Touch touchB = Input.GetTouch(1);
            
            return Vector2.Distance(touchA.position, touchB.position);
        }
    }
}
