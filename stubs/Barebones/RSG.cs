// Stand-in for the RSG namespace (RSG C# promises library): GameMenu.cs imports it and uses none of
// its types, so an empty declaration is enough.
namespace RSG
{
}
