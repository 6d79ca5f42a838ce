/*
 * Opaque 32-byte value type with sequential layout that mirrors a native C++ class.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualC;

[DebugInfoInPDB, MiscellaneousBits(0x40), NativeCppClass, StructLayout(LayoutKind.Sequential, Size=0x20)]
internal struct AppDomainInfo
{
    private long _storage;
}
