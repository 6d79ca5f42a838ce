using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace GarreTor.Explorer.Utilities
{
    /// <summary>
    /// Drives a running Visual Studio through its automation object, late-bound, so no Visual
    /// Studio assembly is needed to build or run the Explorer.
    /// </summary>
    public static class VisualStudioUtilities
    {
        private const string AutomationProgId = "VisualStudio.DTE";

        /// <summary>
        /// Opens the file in the running IDE, moves the caret to the line and 1-based offset and
        /// brings the IDE to the front.
        /// </summary>
        public static void MoveToLineAndOffset(string file, int line, int offset)
        {
            object ide;
            try
            {
                ide = Marshal.GetActiveObject(AutomationProgId);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Visual Studio is not running: " + ex.Message, ex);
            }

            Call(Get(ide, "ItemOperations"), "OpenFile", file);
            Call(Get(Get(ide, "ActiveDocument"), "Selection"), "MoveToLineAndOffset", line, offset);
            Call(Get(ide, "MainWindow"), "Activate");
        }

        private static object Get(object target, string property)
        {
            return target.GetType().InvokeMember(property, BindingFlags.GetProperty, null, target, null);
        }

        private static object Call(object target, string method, params object[] args)
        {
            return target.GetType().InvokeMember(method, BindingFlags.InvokeMethod, null, target, args);
        }
    }
}
