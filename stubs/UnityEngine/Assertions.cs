// Stand-in for UnityEngine.Assertions (Unity engine): the code only imports the namespace.
namespace UnityEngine.Assertions
{
}
