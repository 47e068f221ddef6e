using System;
using System.IO;
using System.Runtime.InteropServices;
using Xunit.Runner.InProc.SystemConsole;

namespace BelmeDex.Tests
{
    /// <summary>
    /// The test program's start, in place of the one xunit generates. As xunit's runner ends it
    /// queues a timer on the thread pool, and Mono 6.8 now and then aborts when the runtime shuts
    /// down while that timer is being made, which spoils the output the test host reads. Under
    /// Mono the process therefore ends as soon as the runner is done and its output is flushed.
    /// </summary>
    internal static class Program
    {
        [DllImport("libc")]
        private static extern void _exit(int status);

        public static int Main(string[] args)
        {
            TextWriter output = Console.Out;
            int result = ConsoleRunner.Run(args).GetAwaiter().GetResult();
            if (Type.GetType("Mono.Runtime") != null)
            {
                output.Flush();
                Console.Error.Flush();
                _exit(result);
            }
            return result;
        }
    }
}
