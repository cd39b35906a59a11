/*
 * Holds process-wide platform flags and logging hooks as settable static properties; the static
 * constructor sets both flags to false and routes every log level to the console until the host
 * replaces the delegates.
 */
using System;

namespace GalraLin.Internal
{
	public class NZPlatform
	{
		public static string SharedData { get; set; }
		public static bool isEditor { get; set; }
		public static bool isWindows { get; set; }
		
		public static Action<string> LogOutput { get; set; }
		public static Action<string> LogDebug { get; set; }
		public static Action<string> LogWarning { get; set; }
		public static Action<string> LogError { get; set; }
		public static Action<Exception> LogException { get; set; }

		static NZPlatform()
		{
			isEditor = false;
			isWindows = false;

			LogOutput = (x) => Console.WriteLine(x);
			LogDebug = (x) => Console.WriteLine(x);
			LogWarning = (x) => Console.WriteLine(x);
			LogError = (x) => Console.WriteLine(x);
			LogException = (x) => Console.WriteLine(x);
		}
	}
}
