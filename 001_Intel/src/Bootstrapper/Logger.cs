/*
 * Prints a console line made of a bracketed severity tag, a magenta arrow and the message. Log
 * maps the severity to a colour, and WriteLine resets the colour after each coloured piece so the
 * brackets and text stay in the default colour.
 */
using System;

namespace Bootstrapper
{
    public static class Logger
    {
        public enum LogType { Info, Warning, Error }

        public static void Log(string Message, LogType Type = LogType.Info)
        {
            // A value outside the three members matches no case, so nothing is printed.
            switch (Type)
            {
                case LogType.Info:
                    WriteLine(Message, Type, ConsoleColor.DarkBlue);
                    break;

                case LogType.Warning:
                    WriteLine(Message, Type, ConsoleColor.DarkYellow);
                    break;

                case LogType.Error:
                    WriteLine(Message, LogType.Error, ConsoleColor.DarkRed);
                    break;
            }
        }

        private static void WriteLine(string Text, LogType Type, ConsoleColor Color)
        {
            Console.Write("[");
            Console.ForegroundColor = Color;
            // The tag is the enum name uppercased, so Warning prints WARNING.
            Console.Write(Type.ToString().ToUpper());
            Console.ResetColor();
            Console.Write("]");
            Console.ForegroundColor = ConsoleColor.DarkMagenta;
            Console.Write(" -> ");
            Console.ResetColor();
            Console.Write(Text);
            Console.WriteLine();
        }
    }
}
