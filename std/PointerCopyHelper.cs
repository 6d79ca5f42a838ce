/*
 * Gives a native C++ helper type a static CopyFrom that passes both pointers, in order and
 * unchanged, to Module1.zf, adding no managed logic.
 */
namespace std
{
    using System.Runtime.CompilerServices;
    using System.Security;
    using System.Security.Permissions;
    using Microsoft.VisualC;

    [DebugInfoInPDB, MiscellaneousBits(0x40), NativeCppClass]
    internal struct PointerCopyHelper
    {
        [SpecialName]
        public static unsafe void CopyFrom(PointerCopyHelper* _Left, PointerCopyHelper* _Right)
        {
            Module1.zf(_Left, _Right);
        }
    }
}
