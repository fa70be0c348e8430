/*
 * Exposes a placemat model's art transforms and animator, and records sorting layer, order and
 * alpha as plain values for other code to read. The setters only store the value.
 * SetSkeletonAnimator swaps the animator for one on the given Spine skeleton's object, adding one
 * when none is there, and gives it the controller.
 */
using Spine.Unity;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// The model of a character or decoration on the placemat: its art roots, sorting, fade, and
    /// the animator that walks and waves.
    /// </summary>
    public class CollectNpcAnimController : MonoBehaviour
    {
        [SerializeField] private Transform m_artRoot;
        [SerializeField] private Transform m_artScalerRoot;
        [SerializeField] private Animator m_animator;

        public NonDrawingGraphic clickTarget;

        public Transform ArtRoot
        {
            get { return m_artRoot; }
        }

        public Transform ArtScalerRoot
        {
            get { return m_artScalerRoot; }
        }

        public Animator Animator
        {
            get { return m_animator; }
        }

        public string SortingLayer { get; private set; }

        public int SortingOrder { get; private set; }

        /// <summary>
        /// Starts at 1, fully opaque, until SetAlpha is called.
        /// </summary>
        public float Alpha { get; private set; } = 1f;

        public void SetSortingLayer(string layerName)
        {
            SortingLayer = layerName;
        }

        public void SetSortingOrder(int order)
        {
            SortingOrder = order;
        }

        public void SetAlpha(float alpha)
        {
            Alpha = alpha;
        }

        public void SetSkeletonAnimator(SkeletonAnimator skeletonAnimator, RuntimeAnimatorController controller)
        {
            // The found or added animator replaces the serialized one, so the Animator property
            // returns it from here on.
            m_animator = skeletonAnimator.GetComponent<Animator>() ?? skeletonAnimator.gameObject.AddComponent<Animator>();
            m_animator.runtimeAnimatorController = controller;
        }
    }
}
