// Stand-in of the shim that the update tasks start: it appends its arguments, one run a line,
// to tvsuShim.log beside itself.
using System;
using System.IO;

internal static class Shim
{
    private static void Main(string[] args)
    {
        string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tvsuShim.log");
        File.AppendAllText(log, string.Join(" ", args) + Environment.NewLine);
    }
}
