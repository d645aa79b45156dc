// Stand-in for the Unity engine's Font (UnityEngine): a font asset that labels name; it holds no glyphs.
namespace UnityEngine
{
    public class Font : Object { }
}
