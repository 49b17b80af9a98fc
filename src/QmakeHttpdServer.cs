/*
 * Controls a companion server process from outside. When the server isn't running it launches the
 * executable that sits next to this application; when it is running it sends numeric commands to
 * the server's window. Each command travels as a WM_COPYDATA message whose only payload is the
 * command ID in dwData. Every public operation catches any exception, stores its message in one
 * shared static field read through ErrorMsg, and returns false. That field is never cleared, so it
 * may describe an earlier failure. Auto-start is handled as a named value under the machine-wide
 * Run registry key.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Microsoft.Win32;

namespace QmakeInstall
{
	public class QmakeHttpdServer
	{
		private const int WM_COPYDATA          = 0x4A;
		/// <summary>
		/// These command IDs are carried in dwData rather than as the message ID, so they must
		/// match what the server's window reads from the copied structure.
		/// </summary>
		private const int QMAKEHTTPD_SHUTDOWN  = 333;
		private const int QMAKEHTTPD_STOP      = 334;
		private const int QMAKEHTTPD_START     = 335;
		private const int QMAKEHTTPD_SHOW_QUIZ_RESULTS = 336;

		// using same names of QmakeHttpd:
		private const string QMAKEHTTPD_PROCESS_NAME   = "QmakeHttpd";
		/// <summary>
		/// FindWindow must match both the window class and the title exactly, or no window is
		/// found.
		/// </summary>
		private const string QMAKEHTTPD_CLASSNAME      = "QmakeHttpdGui";
		private const string QMAKEHTTPD_WINDOWNAME     = "QmakeHttpdGui";
		private const string QMAKEHTTPD_APPLICATION_NAME = "QmakeHTTPd";
		private const string QMAKEHTTPD_REGISTRY_PATH  =
			"SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run";

		private static string _ErrorMsg;

		[DllImport("user32.dll")]
		public static extern IntPtr SendMessage(IntPtr hwnd, uint Msg,
				IntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll")]
		public static extern IntPtr FindWindow(string
				lpClassName, string lpWindowName);

		private struct COPYDATASTRUCT
		{
			public IntPtr dwData;       // Specifies data to be passed
			public int cbData;          // Specifies the data size
			public IntPtr lpData;       // Pointer to data to be passed
		}

		/// <summary>
		/// Builds an empty COPYDATASTRUCT carrying only the command ID and copies it to unmanaged
		/// memory, because SendMessage takes a pointer. The call succeeds only when the receiving
		/// window returns exactly 1; any other return gives false.
		/// </summary>
		private static unsafe bool SendMessageToServer(int msgID)
		{
			bool result = false;

			COPYDATASTRUCT msgData;
			msgData.dwData = (IntPtr)msgID;
			msgData.cbData = 0;
			msgData.lpData = (IntPtr)0;

			IntPtr hwnd = FindWindow(QMAKEHTTPD_CLASSNAME, QMAKEHTTPD_WINDOWNAME);
			IntPtr msgDataPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(msgData));
			Marshal.StructureToPtr(msgData, msgDataPtr, false);

			if ((int)SendMessage(hwnd, WM_COPYDATA, (IntPtr)0, msgDataPtr) == 1)
			{
				result = true;
			}
			// This is freed only after SendMessage returns. SendMessage waits for the receiving
			// window to handle the message, so the pointer stays valid while the server reads it.
			Marshal.FreeCoTaskMem(msgDataPtr);

			return (result);
		}

        private static string GetServerExeFileName()
		{
			string dirName = Path.GetDirectoryName(Application.ExecutablePath);
			// For an executable in directory D this yields D\QmakeHttpd.exe.
			string fileName = dirName + "\\" + QMAKEHTTPD_PROCESS_NAME + ".exe";
			return (fileName);
		}

        // If the server is running, returns true
        public static bool IsRunning
        {
            // The match is by process name, ignoring case, so any process with this name counts as
            // the server.
            get { return QmakeInstallMain.CheckProcessRunning(QMAKEHTTPD_PROCESS_NAME); }
        }
        
        // Start the server
        public static bool Start()
		{
            try
            {
				if (!IsRunning)
				{
					// start process when it's not running
					string serverExe = GetServerExeFileName();
					Process.Start(serverExe);
					// Returns true once the launch succeeds, without waiting for the server's
					// window to exist.
					return (true);
				}
				else
				{
					// send Start message to the running process
					return (SendMessageToServer(QMAKEHTTPD_START));
				}
            }
            catch (Exception e)
            {
                _ErrorMsg = e.Message;
            }

			return (false);
		}

        // Stop the server
        public static bool Stop()
        {
			try
			{
				// False covers both "not running" and "message not accepted", so callers cannot
				// tell these apart.
				if (IsRunning)
				{
					return (SendMessageToServer(QMAKEHTTPD_STOP));
				}
			}
			catch (Exception e)
			{
				_ErrorMsg = e.Message;
			}

			return (false);
        }

        // Exit from the server
        public static bool Exit()
        {
			try
			{
				if (IsRunning)
				{
					return (SendMessageToServer(QMAKEHTTPD_SHUTDOWN));
				}
			}
			catch (Exception e)
            {
                _ErrorMsg = e.Message;
			}

			return (false);
        }

		// Kill the server (in case of error)
		public static bool Kill()
		{
			try
			{
				Process[] procList =
						Process.GetProcessesByName(QMAKEHTTPD_PROCESS_NAME);

				// If no process matches, the loop does nothing and the result is still true. The
				// first exception stops the loop and leaves any remaining processes alive.
				foreach (Process proc in procList)
				{
					proc.Kill();
				}

				return (true);
			}
			catch (Exception e)
			{
				_ErrorMsg = e.Message;
			}

			return (false);
		}

		// Show "Quiz Results" windows
		public static bool ShowQuizResults()
		{
			try
			{
				if (IsRunning)
				{
					return (SendMessageToServer(QMAKEHTTPD_SHOW_QUIZ_RESULTS));
				}
			}
			catch (Exception e)
			{
				_ErrorMsg = e.Message;
			}

			return (false);
		}

        // Get and set the auto-start state
		public static bool IsAutostart
		{
			get
			{
				try
				{
					using (RegistryKey regKey =
							Registry.LocalMachine.OpenSubKey(QMAKEHTTPD_REGISTRY_PATH))
					{
						if (regKey != null)
						{
							// Only the value's presence is checked, not whether it points at this
							// executable.
							if (regKey.GetValue(QMAKEHTTPD_APPLICATION_NAME) != null)
								return (true);
						}
					}
				}
				catch (Exception e)
				{
					_ErrorMsg = e.Message;
				}

				return (false);
			}
		}

		public static bool SetAutostart()
		{
			try
			{
				// Opened for writing under LocalMachine, which normally needs administrator
				// rights; without them the exception leads to false.
				using (RegistryKey regKey =
						Registry.LocalMachine.OpenSubKey(QMAKEHTTPD_REGISTRY_PATH, true))
				{
					if (regKey != null)
					{
						string serverExe = GetServerExeFileName();
						regKey.SetValue(QMAKEHTTPD_APPLICATION_NAME, serverExe);
						return (true);
					}
				}
			}
			catch (Exception e)
			{
				_ErrorMsg = e.Message;
			}

			return (false);
		}

		public static bool ResetAutostart()
		{
			try
			{
				using (RegistryKey regKey =
						Registry.LocalMachine.OpenSubKey(QMAKEHTTPD_REGISTRY_PATH, true))
				{
					if (regKey != null)
					{
						// DeleteValue with one argument throws when the value is absent, so
						// resetting an unset auto-start returns false and sets ErrorMsg.
						regKey.DeleteValue(QMAKEHTTPD_APPLICATION_NAME);
						return (true);
					}
				}
			}
			catch (Exception e)
			{
				_ErrorMsg = e.Message;
			}

			return (false);
		}

		public static string ErrorMsg
		{
			get { return (_ErrorMsg); }
		}
	}
}
