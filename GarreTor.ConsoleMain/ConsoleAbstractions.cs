/*
 * Declares a callback type for console control events and the numeric codes those events carry.
 */
namespace GarreTor.ConsoleMain
{
    public delegate void ConsoleCtrlDelegate(ConsoleEvent consoleEvent);

    public enum ConsoleEvent : uint
    {
        Ctrl_C = 0,
        Ctrl_Break = 1,
        Ctrl_Close = 2,
        /// <summary>
        /// Codes 3 and 4 are unused, so the values are not contiguous.
        /// </summary>
        Ctrl_Logoff = 5,
        Ctrl_Shutdown = 6,
    }
}
