/*
 * Runs each command-line argument through VlessProfile.TryParse. A parsed link has its fields
 * printed to standard output and a refused link has its message written to standard error. A
 * refusal does not stop the remaining arguments.
 */
using System;

namespace BrimeTo {
    /// <summary>Parses each link given as an argument and prints its profile or why it was refused.</summary>
    internal static class Program {
        private static int Main(string[] args) {
            // Stays 0 only when every argument parses, including when there are no arguments, and
            // any refusal sets it to 1 for the process exit code.
            int code = 0;
            foreach (string raw in args) {
                VlessProfile p;
                string error;
                if (!VlessProfile.TryParse(raw, out p, out error)) {
                    Console.Error.WriteLine(error);
                    code = 1;
                    // On refusal p is null, as the tests expect, so printing is skipped.
                    continue;
                }
                Console.WriteLine("Server:      " + p.Server);
                Console.WriteLine("Port:        " + p.Port);
                Console.WriteLine("Uuid:        " + p.Uuid);
                Console.WriteLine("Flow:        " + p.Flow);
                Console.WriteLine("PublicKey:   " + p.PublicKey);
                Console.WriteLine("ShortId:     " + p.ShortId);
                Console.WriteLine("ServerName:  " + p.ServerName);
                Console.WriteLine("Fingerprint: " + p.Fingerprint);
                Console.WriteLine("DisplayName: " + p.DisplayName);
            }
            return code;
        }
    }
}
