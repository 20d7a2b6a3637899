/*
 * Runs the stdio mode to completion when the arguments request it, and otherwise starts the
 * desktop app.
 */
using System;
using NeatView;
using CalvaLix.Misc;

namespace CalvaLix
{
    public static class MainEntry
    {
        [STAThread]
        public static void Main(string[] args)
        {
            if (CalvaLixStdioMode.IsRequested(args))
            {
                CalvaLixStdioMode.Run(args).GetAwaiter().GetResult();
                return;
            }

            var app = new App();
            app.Run();
        }
    }
}
