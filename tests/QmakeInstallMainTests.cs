/*
 * Runs ActionsBeforeInstall as the installer does, answering each message box through AnswerBoxes.
 * The returned titles show how many boxes opened and in which language. The cases: with nothing
 * running the result is "OK" with no box, and a running QuizFaber editor gives "ABORT" until it is
 * closed and Retry is chosen. A running server is shut down only after Yes, or killed when it has
 * no window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;

using Xunit;

namespace QmakeInstall.Tests
{
	public class QmakeInstallMainTests : ProcessTest
	{
		/// <summary>
		/// Set inside the lambda, so it holds the answer of the latest BeforeInstall call.
		/// </summary>
		private string _Result;

		// Runs the pre-install check as the installer does and returns the titles of its boxes.
		private List<string> BeforeInstall(string lang, params Func<DialogResult>[] answers)
		{
			return (AnswerBoxes(() => _Result = new QmakeInstallMain().ActionsBeforeInstall(lang),
					answers));
		}

		[Fact]
		public void NothingRunningGivesOkWithNoBox()
		{
			Assert.Empty(BeforeInstall("eng"));
			Assert.Equal("OK", _Result);
		}

		[Fact]
		public void EditorRunningMustBeClosedBeforeRetry()
		{
			Process editor = StartNamed("QuizFaber");

			Assert.Single(BeforeInstall("eng", () => DialogResult.Cancel));
			Assert.Equal("ABORT", _Result);

			// still running after Retry: no second box
			Assert.Single(BeforeInstall("eng", () => DialogResult.Retry));
			Assert.Equal("ABORT", _Result);

			// The answer kills the editor before returning Retry, so the recheck finds it gone and
			// returns OK after a single box.
			Assert.Single(BeforeInstall("eng", () =>
			{
				editor.Kill();
				editor.WaitForExit();
				return (DialogResult.Retry);
			}));
			Assert.Equal("OK", _Result);
		}

		[Fact]
		public void BoxesAreItalianOnlyForIta()
		{
			StartNamed("QuizFaber");

			// The language match ignores case: "ITA" gives Italian titles, and another code such
			// as "deu" gets English ones.
			Assert.Equal(new[] { "Errore" }, BeforeInstall("ITA"));
			Assert.Equal(new[] { "Error" }, BeforeInstall("deu"));
		}

		[Fact]
		public void ServerRunningIsClosedOnlyWhenTheUserSaysYes()
		{
			Process server = StartServer();

			Assert.Equal(new[] { "Question" }, BeforeInstall("eng", () => DialogResult.No));
			Assert.Equal("ABORT", _Result);
			// Answering No leaves the server running.
			Assert.False(server.HasExited);

			Assert.Equal(new[] { "Domanda" }, BeforeInstall("ita", () => DialogResult.Yes));
			Assert.Equal("OK", _Result);
			Assert.Equal("SHUTDOWN", server.StandardOutput.ReadLine());
			Assert.True(server.WaitForExit(5000));
		}

		[Fact]
		public void ServerWithNoWindowIsKilled()
		{
			// A sleep copy has the server's name but no window, so it can only be ended by killing
			// the process, and one box still asks first.
			Process server = StartNamed("QmakeHttpd");

			Assert.Single(BeforeInstall("eng", () => DialogResult.Yes));
			Assert.Equal("OK", _Result);
			Assert.True(server.WaitForExit(5000));
		}
	}
}
