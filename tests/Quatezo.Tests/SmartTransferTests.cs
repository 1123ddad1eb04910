/*
 * Each test builds a temporary update folder holding the updater and a new program.dll, and an app
 * folder with the old program.dll and a shell script standing as the program to restart. The tests
 * then poll the file system and the X window list, kill the updater at the end, and Dispose
 * removes both folders.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Quatezo.Tests
{
	// Starts the built SmartTransfer.exe under Mono as the updater would be started, from a folder holding the update.
	public class SmartTransferTests : IDisposable
	{
		private readonly string _root = Path.Combine(Path.GetTempPath(), "st-" + Guid.NewGuid().ToString("N"));
		private readonly string _update, _app;

		public SmartTransferTests()
		{
			_update = Directory.CreateDirectory(Path.Combine(_root, "update")).FullName;
			_app = Directory.CreateDirectory(Path.Combine(_root, "app")).FullName;
			// The built updater is copied into the update folder, which is its working directory.
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SmartTransfer.exe"), Path.Combine(_update, "SmartTransfer.exe"));
			File.WriteAllText(Path.Combine(_update, "program.dll"), "new");
			File.WriteAllText(Path.Combine(_app, "program.dll"), "old");
			// The script touches "started" next to itself, so that file shows it was run.
			File.WriteAllText(Path.Combine(_app, "target.sh"), "#!/bin/sh\ntouch \"$(dirname \"$0\")/started\"\n");
			// Made executable so the updater can start it.
			Process.Start("chmod", "+x " + Path.Combine(_app, "target.sh")).WaitForExit();
		}

		private Process Start(string argument)
		{
			var info = new ProcessStartInfo("mono", "SmartTransfer.exe " + argument) { WorkingDirectory = _update, UseShellExecute = false };
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			return Process.Start(info);
		}

		private static bool WaitFor(Func<bool> condition)
		{
			// Polls up to 150 times at 100 ms, about 15 seconds, then checks once more for the
			// result.
			for (int i = 0; i < 150 && !condition(); i++)
				Thread.Sleep(100);
			return condition();
		}

		private static bool WindowShown(string title)
		{
			var info = new ProcessStartInfo("xwininfo", "-root -tree") { UseShellExecute = false, RedirectStandardOutput = true };
			// xwininfo lists every window with its title in double quotes.
			using (var p = Process.Start(info))
				return p.StandardOutput.ReadToEnd().Contains("\"" + title + "\"");
		}

		[Fact]
		public void CopiesItsFolderIntoTheProgramsFolderAndRestartsIt()
		{
			using (Process p = Start(Path.Combine(_app, "target.sh")))
			{
				try
				{
					Assert.True(WaitFor(() => File.Exists(Path.Combine(_app, "started"))), "target not started");
					Assert.Equal("new", File.ReadAllText(Path.Combine(_app, "program.dll")));
					// The updater itself is left out of what is copied.
					Assert.False(File.Exists(Path.Combine(_app, "SmartTransfer.exe")));
					Assert.True(WaitFor(() => WindowShown("Smart Updater")));
				}
				finally { p.Kill(); }
			}
		}

		[Fact]
		public void BareFileNameShowsTheErrorAndCopiesNothing()
		{
			// A name without a folder is passed instead of the script's full path.
			using (Process p = Start("target.sh"))
			{
				try
				{
					Assert.True(WaitFor(() => WindowShown("Error")));
					Assert.Equal("old", File.ReadAllText(Path.Combine(_app, "program.dll")));
					Assert.False(File.Exists(Path.Combine(_app, "started")));
				}
				finally { p.Kill(); }
			}
		}

		public void Dispose()
		{
			Directory.Delete(_root, true);
		}
	}
}
