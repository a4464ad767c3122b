// The start: plays the Unity player. It loads the first scene (Boot), runs the frame loop and reads typed
// commands from standard input, one a line (see README); the end of the input quits as `quit` does.
using System;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Boot.Start();
            Commands commands = new Commands(Console.Out);
            string line;
            while (!commands.Quitting && (line = Console.In.ReadLine()) != null)
            {
                commands.Execute(line);
            }
            if (!commands.Quitting)
            {
                commands.Execute("quit");
            }
            return 0;
        }
    }
}
