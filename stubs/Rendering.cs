// Stand-in for the render pipeline's post-processing Volume (UnityEngine.Rendering): only its weight.
namespace UnityEngine.Rendering
{
    public class Volume : Behaviour
    {
        public float weight = 1f;
    }
}
