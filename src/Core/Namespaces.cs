// Namespaces that game files import but that hold no types of their own here.

namespace Evo.UI
{
}

namespace Core.Idle
{
}
