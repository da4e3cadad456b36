// Stand-in for the BarebonesLogger namespace (Barebones Master Server Framework): GameWWW.cs imports
// it and uses none of its types, so an empty declaration is enough.
namespace BarebonesLogger
{
}
