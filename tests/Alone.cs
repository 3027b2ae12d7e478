using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using Xunit;

/// <summary>
/// Runs a test's piece in a process of its own: there, as in the programs, an exception that a thread
/// lets go ends the process (the test host lets such exceptions pass).
/// </summary>
static class Alone
{
    /// <summary>
    /// GetType with a bare full name finds only types in this assembly. The method must be static
    /// and non-public.
    /// </summary>
    public static void Main(string[] args)
    {
        Type.GetType(args[0]).GetMethod(args[1], BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        // Gives background threads time to throw after the method returns. "alive" is written only
        // if the process outlived them.
        Thread.Sleep(1000);
        Console.Write("alive");
    }

    public static void StaysAlive(Type type, string method)
    {
        // Runs this test assembly under mono, with Main above as the entry point.
        var start = new ProcessStartInfo("mono", string.Format("\"{0}\" {1} {2}", new Uri(typeof(Alone).Assembly.CodeBase).LocalPath, type.FullName, method));
        start.UseShellExecute = false;
        start.RedirectStandardOutput = true;
        using (Process process = Process.Start(start))
        {
            Assert.Equal("alive", process.StandardOutput.ReadToEnd());
            process.WaitForExit();
        }
    }
}
