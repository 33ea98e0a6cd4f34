// Stand-in for the desktop program's status window (outside code, not part of this library).
// It writes captions and messages to the console, runs commands for real, answers questions from
// standard input (the first option when there is none) and never reports a licensed user.
using System;
using System.Diagnostics;
using System.IO;

namespace ewUtils
{
	public class StatusForm
	{
		public void ShowStatus2(int hwnd, string caption)
		{
			Console.WriteLine("== " + caption);
		}

		public void DispStatus(string message)
		{
			Console.WriteLine(message);
		}

		public void SendMessage(string message, bool isError = false)
		{
			(isError ? Console.Error : Console.Out).Write(message);
		}

		public void CloseStatus()
		{
		}

		public void Refresh()
		{
		}

		public void BringStatusToFront()
		{
			Console.WriteLine("(status window brought to front)");
		}

		public bool StatusIsCancelled()
		{
			return false;
		}

		public bool IsValidUser()
		{
			return false;
		}

		public string GetGUID()
		{
			return Guid.NewGuid().ToString("B").ToUpperInvariant();
		}

		// Returns the 0-based index of the option typed on standard input (its text or its index), else 0
		public int ShowStatus3(string title, string message, string options)
		{
			string[] opts = options.Split(',');
			Console.WriteLine("== " + title + "\n" + message + "\n[" + options + "]");
			string answer = Console.In.ReadLine();
			if (answer == null)
				return 0;
			answer = answer.Trim();
			int index = Array.FindIndex(opts, o => string.Equals(o.Trim(), answer, StringComparison.OrdinalIgnoreCase));
			if (index < 0 && (!int.TryParse(answer, out index) || index < 0 || index >= opts.Length))
				index = 0;
			return index;
		}

		// Runs the command line in the folder given (the current one when it does not exist) and returns its output
		public string ExecuteCommand(string command, string workFolder)
		{
			return Run(command, workFolder, false);
		}

		// Runs the command line and relays its output as it comes
		public void ExecuteSend(string command, string workFolder)
		{
			Run(command, workFolder, true);
		}

		private string Run(string command, string workFolder, bool relay)
		{
			bool windows = Path.DirectorySeparatorChar == '\\';
			if (!windows)
				command = command.Replace('\\', '/'); // the command lines are Windows ones: a backslash there only separates folders
			var info = new ProcessStartInfo(windows ? "cmd.exe" : "/bin/sh", (windows ? "/c " : "-c ") + (windows ? command : "'" + command.Replace("'", "'\\''") + "'"))
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				WorkingDirectory = !string.IsNullOrEmpty(workFolder) && Directory.Exists(workFolder) ? workFolder : Directory.GetCurrentDirectory()
			};
			var output = new System.Text.StringBuilder();
			using (var process = new Process { StartInfo = info })
			{
				DataReceivedEventHandler handler = (sender, e) =>
				{
					if (e.Data == null)
						return;
					lock (output)
						output.AppendLine(e.Data);
					if (relay)
						Console.WriteLine(e.Data);
				};
				process.OutputDataReceived += handler;
				process.ErrorDataReceived += handler;
				process.Start();
				process.BeginOutputReadLine();
				process.BeginErrorReadLine();
				process.WaitForExit();
			}
			return output.ToString();
		}
	}
}
