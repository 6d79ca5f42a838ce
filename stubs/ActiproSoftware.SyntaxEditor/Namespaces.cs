// STAND-IN for the third-party WPF syntax editor library (ActiproSoftware.*) that the Explorer's
// source viewer uses; no package registry here serves it. The Explorer imports these namespaces
// without using a type from them; a namespace exists only while it holds a type, so each holds one
// internal, empty placeholder.
namespace ActiproSoftware.Windows.Media.Animation
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace ActiproSoftware.Windows.Controls.Decorators
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace ActiproSoftware.Windows.Controls.Docking
{
    internal static class NamespacePlaceholder
    {
    }
}
