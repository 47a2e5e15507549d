/*
 * Runs an external program with redirected output, forwards each stdout and stderr line to
 * callbacks, then reports the exit code through the done callback via GlobalSingleton.invoke.
 * start runs it on a background task, while run blocks its caller.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;


namespace NaviModel {
	public class ProcessRunner {

		string exe;
		string args;
		Action<string> stdout;
		Action<string> stderr;
		Action<int> done;

		Alvetro.Utils.EProcess activeProcess;

		public ProcessRunner(string exe, string args, Action<string> stdout, Action<string> stderr, Action<int> done) {
			this.exe = exe;
			this.args = args;
			this.stdout = stdout;
			this.stderr = stderr;
			this.done = done;
		}

		public void start() {
			Task t = Task.Factory.StartNew(run);
			// Only on a fault: reports the exception message to stderr and its HResult as the exit
			// code.
			t.ContinueWith(task => {
				var ex = task.Exception.GetBaseException();
				GlobalSingleton.invoke(() => {
					stderr(ex.Message);
					ondone(ex.HResult);
				});
			}, TaskContinuationOptions.OnlyOnFaulted);
		}

		public int run() {

			var p = new Alvetro.Utils.EProcess();
			this.activeProcess = p;

			p.StartInfo.FileName = exe;

			p.StartInfo.Arguments = args;
			p.StartInfo.CreateNoWindow = true;
			// Redirecting output requires shell execution off.
			p.StartInfo.UseShellExecute = false;
			p.StartInfo.RedirectStandardOutput = true;
			p.StartInfo.RedirectStandardError = true;

			// These handlers run on reader threads, not via GlobalSingleton.invoke; e.Data is null
			// at end of stream and is passed on as is.
			p.OutputDataReceived += onStdout;
			p.ErrorDataReceived += onErrout;

			p.Start();

			p.BeginErrorReadLine();
			p.BeginOutputReadLine();


			p.WaitForExit();

			GlobalSingleton.invoke(() => {
				ondone(p.ExitCode);
			});
			

			return p.ExitCode;
		}

		public void KillProcess() {
			if(activeProcess == null)
				return;
			activeProcess.Kill();
		}

		void onErrout(object sender, DataReceivedEventArgs e) {
			stderr(e.Data);
		}

		void onStdout(object sender, DataReceivedEventArgs e) {
			stdout(e.Data);
		}

		void ondone(int exitcode) {
			done?.Invoke(exitcode);
		}
	}
}
