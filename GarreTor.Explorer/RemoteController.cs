/*
 * Passes strings between windows of separate processes using the Windows WM_COPYDATA message. Send
 * copies a string's UTF-16 characters into unmanaged memory, describes them with a CopyDataStruct
 * and sends that to a window handle. Receive takes a Windows Forms Message, reads the same struct
 * from its lParam and decodes the bytes back as UTF-16. The class has only static members and a
 * private constructor.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace GarreTor.Explorer
{
    public sealed class RemoteController
    {
        #region Imports

        /// <summary>
        /// Copies data between different instances of an application.
        /// </summary>
        private const short WM_COPYDATA = 0x4A;

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        static private extern bool SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, ref CopyDataStruct lParam);

        #endregion

        #region Structures

        [StructLayout(LayoutKind.Sequential)]
        private struct CopyDataStruct
        {
            /// <summary>
            /// Occupies the slot of COPYDATASTRUCT's dwData field. Send always sets it to zero and
            /// Receive ignores it.
            /// </summary>
            public IntPtr Padding;

            public int Size;

            public IntPtr Buffer;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RemoteController"/> class.
        /// </summary>
        private RemoteController() { }

        #endregion

        #region Methods

        /// <summary>
        /// Processes the window message.
        /// </summary>
        /// <param name="m">The message.</param>
        /// <returns></returns>
        public static string Receive(Message m)
        {
            var cDataStruct = (CopyDataStruct)m.GetLParam(typeof(CopyDataStruct));
            var buffer = new byte[cDataStruct.Size];
            Marshal.Copy(cDataStruct.Buffer, buffer, 0, cDataStruct.Size);

            return Encoding.Unicode.GetString(buffer);
        }

        /// <summary>
        /// Sends the specified message.
        /// </summary>
        /// <param name="windowHandle">The target window handle.</param>
        /// <param name="message">The message.</param>
        /// <returns></returns>
        public static bool Send(IntPtr windowHandle, string message)
        {
            if (windowHandle != IntPtr.Zero)
            {
                var charArray = message.ToCharArray();

                var cDataStruct = new CopyDataStruct();
                cDataStruct.Padding = IntPtr.Zero;
                // Each UTF-16 character takes two bytes, so "abc" gives a Size of 6. No
                // terminating null is added, so Receive relies on Size alone.
                cDataStruct.Size = charArray.Length * 2;
                cDataStruct.Buffer = Marshal.AllocHGlobal(cDataStruct.Size);
                Marshal.Copy(charArray, 0, cDataStruct.Buffer, charArray.Length);
                // SendMessage blocks until the target window has processed the message, so the
                // buffer can be freed as soon as it returns.
                var result = SendMessage(windowHandle, WM_COPYDATA, IntPtr.Zero, ref cDataStruct);
                Marshal.FreeHGlobal(cDataStruct.Buffer);

                return result;
            }
            return false;
        }
        #endregion
    }
}
