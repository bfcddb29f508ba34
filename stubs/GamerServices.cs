// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices, which MonoGame does not have: an empty
// namespace, so that the game's using lines compile. The game uses nothing from it.
namespace Microsoft.Xna.Framework.GamerServices
{
}
