using System;

namespace Lannodex.Host
{
    /// <summary>
    /// Starts the game and reads typed commands from standard input, one a line, until quit or the end of input.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Game game = Game.Start();
            Console.WriteLine("ready; type a command (screen, tap NAME, key NAME, wait SECONDS, quit ...)");
            string line;
            while (!game.HasQuit && (line = Console.ReadLine()) != null)
            {
                string output = game.Run(line);
                if (output.Length > 0)
                {
                    Console.WriteLine(output);
                }
            }
            return 0;
        }
    }
}
