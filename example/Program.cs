using System;

namespace BesiegeDeformation.Example
{
    /// <summary>
    /// Reads one command a line from standard input and prints what the game would show.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            Host host = new Host();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                try
                {
                    if (line.Trim().Length > 0)
                    {
                        Console.Write(host.Run(line));
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.GetType().Name + ": " + e.Message);
                }
            }
        }
    }
}
