/*
 * Tests whether a UI rect shows on screen by projecting its four world corners through a camera.
 */
using UnityEngine;

namespace QuameVio.Logical
{
    public static class RectTransformExtensions
    {
        /// <summary>
        /// One buffer shared by every call; GetWorldCorners overwrites it each time.
        /// </summary>
        private static readonly Vector3[] s_corners = new Vector3[4];

        /// <summary>True when a corner of the rect is on the camera's screen.</summary>
        public static bool IsVisibleFrom(this RectTransform rectTransform, Camera camera)
        {
            rectTransform.GetWorldCorners(s_corners);
            var screen = new Rect(0f, 0f, Screen.width, Screen.height);
            foreach (Vector3 corner in s_corners)
            {
                // Only corners count, so a rect larger than the screen with all four corners
                // outside returns false.
                if (screen.Contains(camera.WorldToScreenPoint(corner)))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
