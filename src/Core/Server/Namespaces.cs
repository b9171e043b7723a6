// Namespaces that scripts import but whose helpers (EventMessenger, the *Util classes) are
// global: they only have to exist.
namespace Core.Server.event_system
{
}

namespace Core.Server.util
{
}
