/*
 * Looks up a sprite for an icon id.
 */
using UnityEngine;

namespace QuameVio
{
    /// <summary>Icons by id.</summary>
    public interface IIconDatabase
    {
        Sprite GetIcon(string iconId);
    }
}
