/*
 * Lets a coroutine yield until a portrait arrives. The loader request is sent in the constructor,
 * and keepWaiting turns false once the callback stores the instance in graphic.
 */
using UnityEngine;
using QuameVio.Lannodex;

/// <summary>Waits in a coroutine until a journal portrait is loaded.</summary>
public class GraphicResourceRequest : CustomYieldInstruction
{
    public CollectNpcGraphicController graphic { get; private set; }

    private bool m_keepWaiting = true;

    public GraphicResourceRequest(CollectionNpcGraphicLoader loader, string npcId, Transform parent = null)
    {
        loader.GetGraphicInstance(npcId, HandleGraphicLoaded, parent);
    }

    private void HandleGraphicLoaded(CollectNpcGraphicController instance)
    {
        graphic = instance;
        m_keepWaiting = false;
    }

    public override bool keepWaiting
    {
        get { return m_keepWaiting; }
    }
}
