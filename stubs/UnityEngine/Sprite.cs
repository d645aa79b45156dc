// Stand-in for the Unity engine's Sprite (UnityEngine): a sprite asset (no pixels are kept).
namespace UnityEngine
{
    public class Sprite : Object
    {
    }
}
