// STAND-IN: the maker's licence key check is not part of this code. This stand-in refuses every
// key, so no stored licence is ever valid and every program stops at its licence gate.
namespace GarreTor.KeyCheck
{
    public static class KeyCheck
    {
        /// <summary>
        /// Whether the 56 bytes of licence data (36 bytes of product data and a 20-byte check
        /// value) are genuine. Always false here.
        /// </summary>
        public static bool IsGenuine(byte[] productData)
        {
            return false;
        }
    }
}
