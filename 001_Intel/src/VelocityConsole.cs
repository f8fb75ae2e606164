/*
 * Console helpers: setColor sets the foreground color, and smoothWrite prints text plus a newline,
 * one character every 20 ms.
 */
using System;
using System.Threading;
class VelocityConsole
{
    public void setColor(ConsoleColor color)
    {
        Console.ForegroundColor = color;
    }

    public void smoothWrite(string text)
    {
        string texte = text + "\n";
        for (int i = 0; i < texte.Length; i++)
        {
            Thread.Sleep(20);
            Console.Write(texte[i]);
        }
    }
}
