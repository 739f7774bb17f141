// Stand-in for Swan.Logging (EmbedIO's logger, not served here): Info messages written to the console.
using System;

namespace Swan.Logging
{
    public static class Logger
    {
        public static void Info(this string message)
        {
            // Writes straight to the console, unlike Swan, which hands messages to its registered
            // loggers.
            Console.WriteLine("INF >> " + message);
        }
    }
}
