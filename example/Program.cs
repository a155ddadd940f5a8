// Starts the example level and plays it from the commands on standard input, one a line.
using System;

public static class Program
{
    public static void Main()
    {
        var host = new Host();
        Console.WriteLine(host.Status());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Console.WriteLine($"> {line}");
            if (!host.Run(line))
            {
                return;
            }
            Console.WriteLine(host.Status());
        }
        host.Quit();
    }
}
