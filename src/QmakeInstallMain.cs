using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace QmakeInstall
{
	/// <summary>
	/// Pre-install checks run in two stages: the quiz editor must be closed by the user, and the
	/// local web server may be shut down by this class.
	/// </summary>
	public class QmakeInstallMain
	{
		// process running under QmakeInstall
		const string QUIZFABER_PROCESS_NAME = "QuizFaber";

		// constant text for ITAlian user messages
		const string QUESTION_ITA = "Domanda";
		const string ERROR_ITA = "Errore";
		const string ASK_CLOSE_SERVER_ITA = "Il server di QuizFaber server è ancora attivo. Per procedere con l'installazione, il server deve essere chiuso. Chiuderlo ora?";
		const string ERROR_CLOSE_SERVER_ITA = "Impossibile terminare il server di QuizFaber: chiuderlo manualmente e riprovare l'installazione";
		const string ERROR_CLOSE_QUIZFABER_ITA = "QuizFaber è ancora aperto. Per procedere con l'installazione, chiuderlo e dopo premere il pulsante \"Riprova\"...";

		// constant text for ENGlish user messages
		const string QUESTION_ENG = "Question";
		const string ERROR_ENG = "Error";
		const string ASK_CLOSE_SERVER_ENG = "QuizFaber server is still active. To proceed installation, the server must be closed. Close it now?";
		const string ERROR_CLOSE_SERVER_ENG = "Unable to shutdown QuizFaber server : manually close it and then launch again installation";
		const string ERROR_CLOSE_QUIZFABER_ENG = "QuizFaber is still running. To proceed installation, close it and then press the \"Retry\" button...";

		/// <summary>
		/// Returns "OK" or "ABORT". lang is lower-cased before comparing, so a null lang throws
		/// here.
		/// </summary>
		public string ActionsBeforeInstall(string lang)
		{
			// check for QuizFaber running
			if (CheckProcessRunning(QUIZFABER_PROCESS_NAME))
			{
				// shows warning dialog
				if (!WarningQuizFaberRunning(lang))
					// the user has pressed the "Cancel" button
					return ("ABORT");

				// check for QuizFaber running
				if (CheckProcessRunning(QUIZFABER_PROCESS_NAME))
				{
					// QuizFaber is still running
					return ("ABORT");
				}
			}

			// check for QmakeHttpd running
			if (QmakeHttpdServer.IsRunning)
			{
				// ask the user for closing it
				if (QueryCloseServer(lang))
				{
					// try to shutdown server
					if (!QmakeHttpdServer.Exit())
					{
						// Gives the server time to handle the shutdown message before the process
						// is force-killed.
						Thread.Sleep(500);

						// try to shutdown server using brute-force
						if (!QmakeHttpdServer.Kill())
						{
							// unable to shutdown server
							ErrorServerNotClosed(lang);
							return ("ABORT");
						}
						// Gives the killed process time to exit before installation continues.
						Thread.Sleep(500);
					}
				}
				else
				{
					// the user said NO...
					return ("ABORT");
				}
			}

			// Reached when neither process was running or the server was closed.
			return ("OK");
		}

		private bool QueryCloseServer(string lang)
		{
			string title;
			string message;

			// Any value other than "ita", in any letter case, falls back to English.
			if (lang.ToLower() == "ita")
			{
				// user language is ITAlian
				title = QUESTION_ITA;
				message = ASK_CLOSE_SERVER_ITA;
			}
			else
			{
				// user language default is ENGlish
				title = QUESTION_ENG;
				message = ASK_CLOSE_SERVER_ENG;
			}

			return (MessageBox.Show(message,
					title, MessageBoxButtons.YesNo,
					MessageBoxIcon.Question) == DialogResult.Yes);
		}

		private void ErrorServerNotClosed(string lang)
		{
			string title;
			string message;

			if (lang.ToLower() == "ita")
			{
				// user language is ITAlian
				title = ERROR_ITA;
				message = ERROR_CLOSE_SERVER_ITA;
			}
			else
			{
				// user language default is ENGlish
				title = ERROR_ENG;
				message = ERROR_CLOSE_SERVER_ENG;
			}

			MessageBox.Show(message,
					title, MessageBoxButtons.OK,
					MessageBoxIcon.Error);
		}

		private bool WarningQuizFaberRunning(string lang)
		{
			string title;
			string message;

			if (lang.ToLower() == "ita")
			{
				// user language is ITAlian
				title = ERROR_ITA;
				message = ERROR_CLOSE_QUIZFABER_ITA;
			}
			else
			{
				// user language default is ENGlish
				title = ERROR_ENG;
				message = ERROR_CLOSE_QUIZFABER_ENG;
			}

			// Retry is pressed once only: the caller checks the process again and aborts if it is
			// still running, with no further prompt.
			return (MessageBox.Show(message,
					title, MessageBoxButtons.RetryCancel,
					MessageBoxIcon.Warning) == DialogResult.Retry);
		}

		/// <summary>
		/// Matches by process name without letter case and without the ".exe" extension, the form
		/// ProcessName reports. Shared with QmakeHttpdServer.IsRunning.
		/// </summary>
		public static bool CheckProcessRunning(string processName)
		{
			// check for a given process running
			bool result = false;

			foreach (Process proc in Process.GetProcesses())
			{
				// Comparing both names lower-cased makes "quizfaber" match "QuizFaber".
				if (proc.ProcessName.ToLower().Equals(processName.ToLower()))
				{
					// process is running
					result = true;
					break;
				}
			}

			return (result);
		}

	}

}
