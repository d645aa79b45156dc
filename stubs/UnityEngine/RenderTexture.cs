// Stand-in for the Unity engine's RenderTexture (UnityEngine): a texture a camera would render into, of the given size (nothing is rendered).
namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        // The render texture that ReadPixels would read from.
        public static RenderTexture active;

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }
    }
}
