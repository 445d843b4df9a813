// Stand-in for Prism (not served by NuGet here). These namespaces are imported by the code but no
// type of theirs is used (BindableBase is Yummy.Types.BindableBase); each needs one type to exist.
namespace Prism.Mvvm { internal static class NamespaceAnchor { } }
namespace Prism.Ioc { internal static class NamespaceAnchor { } }
namespace Prism.Regions { internal static class NamespaceAnchor { } }
