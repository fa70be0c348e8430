using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>Slides the gameplay HUD off the screen when the level is over.</summary>
    public static class GameplayHudSlide
    {
        public static void SlideOut()
        {
            foreach (LannodexGameplayHud hud in Object.FindObjectsOfType<LannodexGameplayHud>())
            {
                Animator animator = hud.GetComponent<Animator>();
                if (animator != null)
                {
                    animator.SetBool("SlideIn", false);
                }
            }
        }
    }
}
