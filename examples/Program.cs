using System;
using System.Collections.Generic;

namespace Examples
{
    /// <summary>
    /// One short example per library part, picked by the first command-line argument.
    /// </summary>
    internal static class Program
    {
        private static readonly Dictionary<string, Action> examples = new Dictionary<string, Action>(StringComparer.OrdinalIgnoreCase)
        {
            { "kiota", KiotaExample.Run },
            { "sync-crypto", SyncCryptoExample.Run },
            { "licensing", LicensingExample.Run },
            { "prompting", PromptingExample.Run },
            { "html-editor", HtmlEditorExample.Run },
        };

        private static int Main(string[] args)
        {
            Action example;
            if (args.Length == 0 || !examples.TryGetValue(args[0], out example))
            {
                Console.WriteLine("usage: mono Examples.exe <" + string.Join("|", examples.Keys) + ">");
                return 1;
            }
            example();
            return 0;
        }
    }
}
