// Stand-in for the Unity engine's SpriteRenderer (UnityEngine): the sprite it would draw; nothing is drawn.
namespace UnityEngine
{
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
    }
}
