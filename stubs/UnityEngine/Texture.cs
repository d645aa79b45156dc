// Stand-in for the Unity engine's Texture (UnityEngine): an image asset's size and sampling settings (no pixels are kept).
namespace UnityEngine
{
    public class Texture : Object
    {
        public int width;
        public int height;
        public FilterMode filterMode = FilterMode.Bilinear;
        public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
    }
}
