using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>The animated model of a collection character, as the loaders make it.</summary>
    public class CollectNpcAnimController : MonoBehaviour
    {
    }
}
