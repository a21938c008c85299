/*
 * Looks up the example named by the first argument, ignoring case, and runs it with the remaining
 * arguments, or prints the known names and exits with 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Examples
{
    /// <summary>
    /// One short example per library part, picked by the first command-line argument.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Keys compare ignoring case, so "Kiota" finds the kiota entry; entries wrapped in a
        /// lambda drop the input they are given.
        /// </summary>
        private static readonly Dictionary<string, Action<string[]>> examples = new Dictionary<string, Action<string[]>>(StringComparer.OrdinalIgnoreCase)
        {
            { "kiota", input => KiotaExample.Run() },
            { "sync-crypto", input => SyncCryptoExample.Run() },
            { "licensing", input => LicensingExample.Run() },
            { "prompting", input => PromptingExample.Run() },
            { "html-editor", input => HtmlEditorExample.Run() },
            { "theme-editor", ThemeEditorExample.Run },
            { "calendar", CalendarExample.Run },
            { "drive", DriveExample.Run },
            { "sync-models", SyncModelsExample.Run },
        };

        /// <summary>
        /// The arguments after the example's name are its input.
        /// </summary>
        private static int Main(string[] args)
        {
            Action<string[]> example;
            // No arguments and an unknown name both take this branch, e.g. "weather" prints the
            // usage line.
            if (args.Length == 0 || !examples.TryGetValue(args[0], out example))
            {
                Console.WriteLine("usage: mono Examples.exe <" + string.Join("|", examples.Keys) + "> [input...]");
                return 1;
            }
            // For "drive f1 a@x" the drive example gets ["f1", "a@x"].
            example(args.Skip(1).ToArray());
            return 0;
        }
    }
}
