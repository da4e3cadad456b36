// Stand-in for Unity's Post-Processing Stack v1 (UnityEngine.PostProcessing): the profile asset and
// its ambient-occlusion model, which only keep whether they are enabled.
namespace UnityEngine.PostProcessing
{
    public abstract class PostProcessingModel
    {
        public bool enabled { get; set; }
    }

    public class AmbientOcclusionModel : PostProcessingModel
    {
    }

    public class PostProcessingProfile : ScriptableObject
    {
        public AmbientOcclusionModel ambientOcclusion = new AmbientOcclusionModel();
    }
}
