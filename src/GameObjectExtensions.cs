using UnityEngine;

public static class GameObjectExtensions
{
    /// <summary>Puts the object and its children on a layer; inactive children too when asked.</summary>
    public static void SetLayerForChildren(this GameObject gameObject, int layer, bool includeInactive = false)
    {
        foreach (Transform child in gameObject.GetComponentsInChildren<Transform>(includeInactive))
        {
            child.gameObject.layer = layer;
        }
    }
}
