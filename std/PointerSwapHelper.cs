/*
 * Gives a native C++ helper type a static SwapWith that passes both pointers, in order, straight
 * to Module1.afb.
 */
namespace std
{
    using System.Runtime.CompilerServices;
    using Microsoft.VisualC;

    [DebugInfoInPDB, MiscellaneousBits(0x40), NativeCppClass]
    internal struct PointerSwapHelper
    {
        [SpecialName]
        public static unsafe void SwapWith(PointerSwapHelper* _Left, PointerSwapHelper* _Right)
        {
            Module1.afb(_Left, _Right);
        }
    }
}
