/*
 * Yield instruction a coroutine can wait on while a collection NPC animation loads. Construction
 * hands the request to the loader with HandleAnimLoaded as the callback. That callback stores the
 * controller in anim and stops the wait.
 */
using UnityEngine;
using QuameVio.Lannodex;


public class AnimationResourceRequest : CustomYieldInstruction
{
    public CollectNpcAnimController anim { get; private set; }

    private CollectionNpcAnimationLoader animLoader;
    private bool m_keepWaiting;

    /// <summary>
    /// Loads the animation
    /// </summary>
    public AnimationResourceRequest(CollectionNpcAnimationLoader collectionNpcAnimationLoader, string npcId, ModelData modelData)
    {
        m_keepWaiting = true;
        animLoader = collectionNpcAnimationLoader;
        // No parent transform is passed here, unlike the other constructor.
        animLoader.GetAnimInstance(npcId, modelData, HandleAnimLoaded, null);
    }

    /// <summary>
    /// Loads the animation
    /// </summary>
    public AnimationResourceRequest(CollectionNpcAnimationLoader collectionNpcAnimationLoader, string npcId, ModelData modelData, Transform parent)
    {
        m_keepWaiting = true;
        animLoader = collectionNpcAnimationLoader;
        animLoader.GetAnimInstance(npcId, modelData, HandleAnimLoaded, parent);
    }

    private void HandleAnimLoaded(CollectNpcAnimController instance)
    {
        anim = instance;
        m_keepWaiting = false;
    }

    /// <summary>
    /// Unity polls this each frame; it stays true until HandleAnimLoaded runs, which may already
    /// have happened inside the constructor.
    /// </summary>
    public override bool keepWaiting
    {
        get
        {
            return m_keepWaiting;
        }
    }
}
