// These namespaces are named by using directives in src (FXElement.cs, PrefabPoolBase.cs) but
// none of the types those files use belongs in them, so they hold no types.

namespace Carbon.Core.DataStructures
{
}

namespace Carbon.Core.Diagnostics
{
}

namespace Carbon.Core.Memory
{
}
