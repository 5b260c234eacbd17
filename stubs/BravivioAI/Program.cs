// Stand-in for the installed product Bravivio AI: it only says that it was started, where and with what.
using System;

internal static class Program
{
    private static void Main(string[] args)
    {
        Console.WriteLine("Bravivio AI (stand-in) started in " + Environment.CurrentDirectory + " with arguments: " + string.Join(" ", args));
    }
}
