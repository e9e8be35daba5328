// Stand-in for the XNA Game Studio 3.1 namespaces the game names only in using lines
// (GamerServices, Storage, Media, Net). A namespace seen from another assembly needs a type in it,
// so each holds one internal placeholder.
namespace Microsoft.Xna.Framework.GamerServices { internal static class Placeholder { } }
namespace Microsoft.Xna.Framework.Storage { internal static class Placeholder { } }
namespace Microsoft.Xna.Framework.Media { internal static class Placeholder { } }
namespace Microsoft.Xna.Framework.Net { internal static class Placeholder { } }
