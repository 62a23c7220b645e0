using System;

namespace ObreRo
{
    /// <summary>
    /// The app's debug log: each line goes to the console.
    /// </summary>
    public static class Log
    {
        public static void Print(string message)
        {
            Console.WriteLine(message);
        }
    }
}
