// Stand-in for the Unity engine's MeshRenderer (UnityEngine): the renderer of a MeshFilter's mesh; nothing is drawn.
namespace UnityEngine
{
    public class MeshRenderer : Renderer
    {
    }
}
