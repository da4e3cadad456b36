// Stand-in for Amplify Bloom's AmplifyBloomBase (Amplify Creations, Asset Store): an image effect
// component that only keeps `enabled`.
namespace AmplifyBloom
{
    public class AmplifyBloomBase : UnityEngine.MonoBehaviour
    {
    }
}
