/*
 * Runs one pre-install or server-control action chosen by the first argument. "before-install"
 * prints the string from ActionsBeforeInstall, with the language taken from the second argument or
 * "eng" by default. Every other known action prints one QmakeHttpdServer boolean, followed by
 * ErrorMsg when that boolean is false and a message is set.
 */
using System;

using QmakeInstall;

namespace QmakeInstallExample
{
	/// <summary>
	/// Does the installer's part: calls the pre-install check or one server control and prints
	/// what it answers.
	/// </summary>
	class Program
	{
		static int Main(string[] args)
		{
			// With no arguments the action is empty and falls through to the usage message.
			string action = (args.Length > 0) ? args[0] : "";
			bool result;

			switch (action)
			{
				case "before-install":
					Console.WriteLine(new QmakeInstallMain().ActionsBeforeInstall(
							(args.Length > 1) ? args[1] : "eng"));
					// Returns 0 whatever the printed string says.
					return (0);
				// IsRunning and IsAutostart are properties that are read, not methods that are
				// called.
				case "is-running":        result = QmakeHttpdServer.IsRunning; break;
				case "start":             result = QmakeHttpdServer.Start(); break;
				case "stop":              result = QmakeHttpdServer.Stop(); break;
				case "exit":              result = QmakeHttpdServer.Exit(); break;
				case "kill":              result = QmakeHttpdServer.Kill(); break;
				case "show-quiz-results": result = QmakeHttpdServer.ShowQuizResults(); break;
				case "is-autostart":      result = QmakeHttpdServer.IsAutostart; break;
				case "set-autostart":     result = QmakeHttpdServer.SetAutostart(); break;
				case "reset-autostart":   result = QmakeHttpdServer.ResetAutostart(); break;
				default:
					Console.WriteLine("usage: QmakeInstallExample before-install|is-running|start|stop|exit|kill|show-quiz-results|is-autostart|set-autostart|reset-autostart [LANG]");
					// Exit code 2 marks bad usage only.
					return (2);
			}

			Console.WriteLine(result);
			// Exit code stays 0 even when the result is false, so failure shows only in the
			// output.
			if (!result && QmakeHttpdServer.ErrorMsg != null)
				Console.WriteLine("ErrorMsg: " + QmakeHttpdServer.ErrorMsg);
			return (0);
		}
	}
}
