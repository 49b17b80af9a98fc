using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using Xunit;

// the tests share the machine's processes, window names and registry
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QmakeInstall.Tests
{
	/// <summary>
	/// Starts the processes a test needs and ends those still running when the test is over.
	/// </summary>
	public class ProcessTest : IDisposable
	{
		private readonly List<Process> _Started = new List<Process>();

		// A copy of /bin/sleep under the given name, so that its process has that name.
		protected Process StartNamed(string name)
		{
			string dirName = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(dirName);
			string fileName = Path.Combine(dirName, name);
			File.Copy("/bin/sleep", fileName);
			return (Started(new ProcessStartInfo(fileName, "60") { UseShellExecute = false }));
		}

		// The server stand-in built beside the tests, once its window is open.
		protected Process StartServer()
		{
			string fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "QmakeHttpd.exe");
			Process server = Started(new ProcessStartInfo(fileName)
					{ UseShellExecute = false, RedirectStandardOutput = true });
			for (int i = 0; i < 50 && QmakeHttpdServer.FindWindow("QmakeHttpdGui", "QmakeHttpdGui") == IntPtr.Zero; i++)
				Thread.Sleep(100);
			return (server);
		}

		private Process Started(ProcessStartInfo info)
		{
			Process proc = Process.Start(info);
			_Started.Add(proc);
			return (proc);
		}

		/// <summary>
		/// Runs call and answers each message box it opens with the next of answers (Cancel when
		/// none is left). Returns the boxes' titles.
		/// </summary>
		protected static List<string> AnswerBoxes(Action call, params Func<DialogResult>[] answers)
		{
			List<string> titles = new List<string>();
			HashSet<Form> answered = new HashSet<Form>();

			using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 })
			{
				timer.Tick += delegate
				{
					foreach (Form box in Application.OpenForms.Cast<Form>().ToList())
					{
						if (box.GetType().Name.Contains("MessageBox") && answered.Add(box))
						{
							titles.Add(box.Text);
							box.DialogResult = (titles.Count <= answers.Length) ?
									answers[titles.Count - 1]() : DialogResult.Cancel;
						}
					}
				};
				timer.Start();
				call();
			}
			return (titles);
		}

		public void Dispose()
		{
			foreach (Process proc in _Started)
			{
				if (!proc.HasExited)
				{
					proc.Kill();
					proc.WaitForExit();
				}
			}
		}
	}
}
