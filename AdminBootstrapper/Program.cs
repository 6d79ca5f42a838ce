/*
 * Dispatches on the first command-line word to register or unregister a license key, or to run an
 * external tool through GarreTorProxyApp. The elevate_garretor command relaunches this same
 * executable with mimic_garretor and quoted arguments, then returns at once. The child runs, waits
 * for and reports the tool. Failures return negative codes, so they stay apart from successful
 * results.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Reflection;
using System.IO;

using System.Diagnostics;
using System.Security.Principal;

using GarreTor.Utilities;

namespace AdminBootstrapper
{
    public class Program
    {
        const int SUCCESS = 0;
        const int ERROR_UNRECOGNIZEDCOMMAND = -1;
        const int ERROR_BADARGFORMAT = -2;
        const int ERROR_MISSINGANARG = -3;
        const int ERROR_UNABLETOFINDEXE = -4;
        
        /// <summary>
        /// Each key byte is written as two hex characters, so 56 bytes need 112 characters.
        /// </summary>
        const int EXPECTED_KEY_ENCODED_LEN = 56 * 2;
        
        public static int Main(string[] args)
        {
            if(args.Length < 1)
                return ERROR_UNRECOGNIZEDCOMMAND;

            if(args[0].Equals("registerkey", StringComparison.InvariantCultureIgnoreCase))
            {
                if (args.Length < 2)
                    return ERROR_MISSINGANARG;

                var key = args[1];
                if(key.Length != EXPECTED_KEY_ENCODED_LEN)
                    return ERROR_BADARGFORMAT;
                
                // Checking the characters first means the byte.Parse calls below cannot throw on
                // bad input.
                if(!Regex.IsMatch(key, "^[0-9A-Fa-f]+$"))
                    return ERROR_BADARGFORMAT;
                
                var decodedKey = new byte[56];
                for (var i = 0; i < decodedKey.Length; i++)
                {
                    // Each pair is read as one byte, so characters "1F" at i = 0 become 0x1F,
                    // which is 31.
                    decodedKey[i] = byte.Parse(key.Substring(i*2, 2), 
                        System.Globalization.NumberStyles.AllowHexSpecifier);
                }
                
                GarreTorKey.RegisterLicense(decodedKey);
            }
            else if(args[0].Equals("unregisterkey", StringComparison.InvariantCultureIgnoreCase))
            {
                GarreTorKey.UnregisterLicense();
            }
            else if(args[0].Equals("elevate_garretor", StringComparison.InvariantCultureIgnoreCase))
            {
                // elevate_garretor takes the same arguments as mimic_garretor with the exception
                // that the 1...n args are surounded by quotes

                if (args.Length < 4)
                    return ERROR_MISSINGANARG;

                // launch garretor process via a proxy process
                var sb = new StringBuilder();
                // Starting at 1 drops the command word, so "elevate_garretor 42 80 tool.exe"
                // becomes mimic_garretor "42" "80" "tool.exe".
                for (var i = 1; i < args.Length; i++)
                    sb.Append(" \"" + args[i] + "\"");
            
                var mimicargs = "mimic_garretor" + sb.ToString();
                var bootstraperLocation = Assembly.GetExecutingAssembly().Location;

                var startInfo = new ProcessStartInfo(bootstraperLocation, mimicargs);
                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = true;

                Trace.WriteLine("elevate_garretor args: " + string.Join(" ", args));
                Trace.WriteLine("elevate_garretor exe: " + bootstraperLocation);
                
                if (!File.Exists(startInfo.FileName))
                    return ERROR_UNABLETOFINDEXE;
                
                var elevatedProc = Process.Start(startInfo);

                // The child's process id is the exit code, and the call does not wait for the
                // child to finish.
                return elevatedProc.Id;
            }
            else if(args[0].Equals("mimic_garretor", StringComparison.InvariantCultureIgnoreCase))
            {
                // the proxy process is re-started
                Trace.WriteLine("mimic_garretor args: " + string.Join(" ", args));
                var proxyApp = new GarreTorProxyApp();
                // The command word is dropped, leaving viewer id, character count, tool path and
                // tool arguments in the order SetupGarreTorExecution expects.
                proxyApp.SetupGarreTorExecution(args.Skip(1).ToArray());
                proxyApp.ExecuteGarreTor();

                // work until garretor has returned
                return proxyApp.WaitForExit();
            }
            else
            {
                return ERROR_UNRECOGNIZEDCOMMAND;
            }

            // Only the registerkey and unregisterkey branches reach this line.
            return SUCCESS;
        }
    }
}
