// The phone stand-in's start: it runs the app as the phone would and reads one command a line from
// standard input, typed or piped (see README.md).
using System;
using System.IO;

namespace PhoneHost
{
    public static class Program
    {
        public static void Main()
        {
            using var phone = new Phone(Console.Out, Path.Combine(AppContext.BaseDirectory, "plugins"));
            phone.Start();
            while (!phone.IsClosed)
            {
                Console.Write("> ");
                string line = Console.ReadLine();
                if (line == null)
                {
                    break;
                }
                if (Console.IsInputRedirected)
                {
                    Console.WriteLine(line);
                }
                phone.Execute(line);
            }
        }
    }
}
