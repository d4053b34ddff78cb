// Stand-in for the Unity engine: renderers, Material, textures and Camera, holding only what the
// project's scripts call (nothing is drawn); written for this project, not Unity's code.
namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material mMaterial;
        public bool enabled { get; set; } = true;

        // Each renderer its own instance, made on first access.
        public Material material => mMaterial != null ? mMaterial : (mMaterial = new Material());

        internal override void CopyEngineState(Component source)
        {
            var r = (Renderer)source;
            enabled = r.enabled;
            if (r.mMaterial != null)
            {
                mMaterial = new Material { name = r.mMaterial.name, color = r.mMaterial.color, mainTexture = r.mMaterial.mainTexture };
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class Material : Object
    {
        internal Material()
        {
        }

        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
    }

    public class Texture : Object
    {
        internal Texture()
        {
        }
    }

    public class Texture2D : Texture
    {
        internal Texture2D()
        {
        }
    }

    public class Camera : Behaviour
    {
        // The first enabled camera on an active scene object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Component c in EngineHost.ActiveComponents())
                {
                    if (c is Camera cam && cam.enabled && cam.tag == "MainCamera")
                        return cam;
                }
                return null;
            }
        }
    }
}
