/*
 * Gives a native C++ helper type a static MoveFrom that passes both pointers, in order, straight
 * to Module1.afz.
 */
namespace std
{
    using System.Runtime.CompilerServices;
    using Microsoft.VisualC;

    [DebugInfoInPDB, MiscellaneousBits(0x40), NativeCppClass]
    internal struct PointerMoveHelper
    {
        [SpecialName]
        public static unsafe void MoveFrom(PointerMoveHelper* _Left, PointerMoveHelper* _Right)
        {
            Module1.afz(_Left, _Right);
        }
    }
}
