using System.Diagnostics;

using Microsoft.Win32;
using Xunit;

namespace QmakeInstall.Tests
{
	public class QmakeHttpdServerTests : ProcessTest
	{
		[Fact]
		public void IsRunningMatchesTheNameInAnyCase()
		{
			// Relies on no QmakeHttpd process running before the test starts.
			Assert.False(QmakeHttpdServer.IsRunning);

			StartNamed("QmakeHttpd");
			Assert.True(QmakeHttpdServer.IsRunning);
			// The lowercase name still matches the process started as "QmakeHttpd", so the name
			// comparison ignores case.
			Assert.True(QmakeInstallMain.CheckProcessRunning("qmakehttpd"));
		}

		[Fact]
		public void KillEndsEveryServerProcess()
		{
			// Two processes with the same name check that Kill ends all of them, not only the
			// first one found.
			Process first = StartNamed("QmakeHttpd");
			Process second = StartNamed("QmakeHttpd");

			Assert.True(QmakeHttpdServer.Kill());
			Assert.True(first.WaitForExit(5000));
			Assert.True(second.WaitForExit(5000));
			// none left
			Assert.True(QmakeHttpdServer.Kill());
		}

		[Fact]
		public void AutostartIsSetReadAndReset()
		{
			Assert.True(QmakeHttpdServer.SetAutostart());
			Assert.True(QmakeHttpdServer.IsAutostart);
			// Autostart is stored as a value named QmakeHTTPd under the machine-wide Run key,
			// pointing at QmakeHttpd.exe.
			Assert.EndsWith("QmakeHttpd.exe", (string)Registry.LocalMachine.OpenSubKey(
					"SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run").GetValue("QmakeHTTPd"));

			Assert.True(QmakeHttpdServer.ResetAutostart());
			Assert.False(QmakeHttpdServer.IsAutostart);
			// A second reset finds no value to remove, so it returns false and leaves an ErrorMsg.
			Assert.False(QmakeHttpdServer.ResetAutostart());
			Assert.NotNull(QmakeHttpdServer.ErrorMsg);
		}

		[Fact]
		public void StartSignalsARunningServer()
		{
			Process server = StartServer();

			Assert.True(QmakeHttpdServer.Start());
			Assert.Equal("START", server.StandardOutput.ReadLine());
		}

		[Fact]
		public void StopSignalsOnlyARunningServer()
		{
			// With no server window Stop has nothing to signal and fails.
			Assert.False(QmakeHttpdServer.Stop());

			Process server = StartServer();
			Assert.True(QmakeHttpdServer.Stop());
			Assert.Equal("STOP", server.StandardOutput.ReadLine());
		}

		[Fact]
		public void ExitShutsTheServerDown()
		{
			Process server = StartServer();

			Assert.True(QmakeHttpdServer.Exit());
			Assert.Equal("SHUTDOWN", server.StandardOutput.ReadLine());
			Assert.True(server.WaitForExit(5000));
		}

		[Fact]
		public void ShowQuizResultsSignalsTheServer()
		{
			Process server = StartServer();

			Assert.True(QmakeHttpdServer.ShowQuizResults());
			Assert.Equal("SHOW_QUIZ_RESULTS", server.StandardOutput.ReadLine());
		}
	}
}
