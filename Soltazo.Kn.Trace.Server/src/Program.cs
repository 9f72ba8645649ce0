/*
 * Starts the trace web server, prints the port it listens on and keeps the process alive until
 * Escape is pressed; other keys are echoed and ignored.
 */
using System;

namespace Soltazo.Kn.Trace.Server
{
	class Program
	{
		static void Main(string[] args)
		{
			Console.WriteLine("EXPERIMENTALNI VERZE (2)");
			Console.WriteLine();

			Server s = new Server();
			s.Start();
			
			Console.WriteLine("Webserver běží na portu {0}. Stiskni klávesu ESC pro ukončení.", s.Port);
			while (true)
			{
				ConsoleKeyInfo k = Console.ReadKey();
				if (k.Key == ConsoleKey.Escape)
				{
					break;
				}
			}
		}
	}
}
