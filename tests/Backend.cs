/*
 * Runs the backend as a child dotnet process and blocks until both its ports accept connections.
 * The one static process field lets Restart kill the previous run first, so each Restart begins
 * again from seed data. The assembly attribute turns off parallel test runs, because every test
 * shares that one process and its fixed ports.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// Starts the backend stand-in (portal API on 127.0.0.1:5080, xframe hosts on 127.0.0.1:443) on
	/// fresh seed data; Restart() gives a test the seed data again.
	/// </summary>
	public static class Backend
	{
		static Process _process;

		public static void Restart ()
		{
			Stop ();
			var output = Path.GetDirectoryName (typeof (Backend).Assembly.Location);
			var tests = output;
			while (Path.GetFileName (tests) != "tests")
				tests = Path.GetDirectoryName (tests);
			// Mirrors the test output path under stubs/Backend: an output of …/tests/bin/Debug
			// gives …/stubs/Backend/bin/Debug.
			var dir = Path.Combine (Path.GetDirectoryName (tests), "stubs", "Backend", Path.GetRelativePath (tests, output));
			_process = Process.Start (new ProcessStartInfo ("dotnet", $"\"{Path.Combine (dir, "Backend.dll")}\" --xframe-https") { WorkingDirectory = dir, RedirectStandardOutput = true });
			_process.OutputDataReceived += (s, e) => { };
			_process.BeginOutputReadLine ();
			AppDomain.CurrentDomain.ProcessExit += (s, e) => Stop ();
			// It tries up to 100 times, 100 ms apart, which is about ten seconds, and gives up
			// early if the process exits.
			for (var i = 0; i < 100 && !_process.HasExited; i++) {
				try {
					using (new TcpClient ("127.0.0.1", 5080))
					using (new TcpClient ("127.0.0.1", 443))
						return;
				} catch (SocketException) {
					Thread.Sleep (100);
				}
			}
			throw new Exception ("backend stand-in did not start");
		}

		public static void Stop ()
		{
			if (_process != null && !_process.HasExited) {
				_process.Kill ();
				_process.WaitForExit ();
			}
			_process = null;
		}
	}
}
