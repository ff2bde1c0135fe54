// Stand-in for the PVR host's log.
using System.Diagnostics;

namespace GBPVR.Public {
	public class Logger {
		public static void Verbose(string message) {
			Trace.WriteLine(message);
		}
	}
}
