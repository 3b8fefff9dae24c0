using System;

namespace Alsaren.Infrastructure
{
    /// <summary>
    /// Writes one line a call to standard error; the text is formatted only when arguments are
    /// given, so text that holds braces can be passed as it is.
    /// </summary>
    public static class Logger
    {
        public static void WriteLineError(string format, params object[] args)
        {
            Write("ERROR", format, args);
        }

        public static void WriteLineErrorIf(bool condition, string format, params object[] args)
        {
            if (condition)
            {
                Write("ERROR", format, args);
            }
        }

        public static void WriteLineInfo(string format, params object[] args)
        {
            Write("INFO", format, args);
        }

        public static void ForceWriteLine(string format, params object[] args)
        {
            Write("FORCE", format, args);
        }

        private static void Write(string level, string format, object[] args)
        {
            string text = (args == null || args.Length == 0) ? format : string.Format(format, args);
            Console.Error.WriteLine("[{0}] {1}", level, text);
        }
    }
}
