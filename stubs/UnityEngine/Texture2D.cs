// Stand-in for the Unity engine's Texture2D (UnityEngine): a 2D image asset of a given size; no pixels are kept, so reading and applying them changes nothing.
namespace UnityEngine
{
    public class Texture2D : Texture
    {
        internal Texture2D() { }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public void ReadPixels(Rect source, int destX, int destY) { }

        public void Apply() { }
    }
}
