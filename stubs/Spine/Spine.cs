// Stand-in for the Spine runtime (Spine.Unity): skeletons and atlases are blank, and a skeleton's
// game object draws nothing.
using UnityEngine;

namespace Spine.Unity
{
    public class AtlasAsset : ScriptableObject
    {
        public static AtlasAsset CreateRuntimeInstance(TextAsset atlasText, Texture2D[] textures, Material materialPropertySource, bool initialize)
        {
            return new AtlasAsset { name = atlasText == null ? "atlas" : atlasText.name };
        }

        public static AtlasAsset CreateRuntimeInstance(TextAsset atlasText, Material[] materials, bool initialize)
        {
            return new AtlasAsset { name = atlasText == null ? "atlas" : atlasText.name };
        }
    }

    public class SkeletonDataAsset : ScriptableObject
    {
        public static SkeletonDataAsset CreateRuntimeInstance(TextAsset skeletonDataFile, AtlasAsset atlasAsset, bool initialize, float scale)
        {
            return new SkeletonDataAsset { name = skeletonDataFile == null ? "skeleton" : skeletonDataFile.name };
        }
    }

    public class SkeletonRenderer : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName;

        public bool valid { get; private set; }

        public static T NewSpineGameObject<T>(SkeletonDataAsset skeletonDataAsset) where T : SkeletonRenderer
        {
            var go = new GameObject("New Spine GameObject", typeof(MeshRenderer));
            T renderer = go.AddComponent<T>();
            renderer.skeletonDataAsset = skeletonDataAsset;
            return renderer;
        }

        public void Initialize(bool overwrite)
        {
            // Valid only tells whether an asset is set; nothing is read or built, whereas Spine
            // builds the skeleton from its data here.
            valid = skeletonDataAsset != null;
        }
    }

    public class SkeletonAnimator : SkeletonRenderer
    {
    }
}
