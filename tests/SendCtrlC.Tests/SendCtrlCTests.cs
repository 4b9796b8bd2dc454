/*
 * Runs the built SendCtrlC tool as a separate dotnet process against a waiting python3 child and
 * checks the tool's exit code. It expects 0 after signalling the given process, and 255 when given
 * no id or the id of a process that has already ended. The child's own exit code shows whether it
 * received SIGINT.
 */
using System.Diagnostics;
using System.Reflection;
using Xunit;

namespace Daldevel.SendCtrlC.Tests {

	public class SendCtrlCTests {

		private const int SigInt = 2;

		private static int RunSendCtrlC(params string[] args) {
			// The tool's directory is read from an assembly metadata entry named
			// SendCtrlCDirectory, and Single throws if that entry is missing or repeated.
			var directory = typeof(SendCtrlCTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
				.Single(a => a.Key == "SendCtrlCDirectory").Value!;
			var info = new ProcessStartInfo("dotnet") { UseShellExecute = false };
			info.ArgumentList.Add(Path.Combine(directory, "SendCtrlC.dll"));
			foreach (var arg in args)
				info.ArgumentList.Add(arg);
			using var process = Process.Start(info)!;
			// The tool must finish within 30 seconds.
			Assert.True(process.WaitForExit(30000));
			return process.ExitCode;
		}

		// A child that takes SIGINT at its default (a background shell would leave it ignored) and waits
		private static Process StartWaitingChild() {
			var info = new ProcessStartInfo("python3") { UseShellExecute = false, RedirectStandardOutput = true };
			info.ArgumentList.Add("-c");
			// The child restores SIGINT's default action and prints ready before it sleeps, so the
			// test sends the signal only after that action is in place.
			info.ArgumentList.Add("import signal, time\nsignal.signal(signal.SIGINT, signal.SIG_DFL)\nprint('ready', flush=True)\ntime.sleep(60)");
			var child = Process.Start(info)!;
			Assert.Equal("ready", child.StandardOutput.ReadLine());
			return child;
		}

		[Fact]
		public void SendsCtrlCToTheProcess() {
			using var child = StartWaitingChild();
			try {
				Assert.Equal(0, RunSendCtrlC(child.Id.ToString()));
				Assert.True(child.WaitForExit(10000), "the child did not end");
				// A child ended by SIGINT reports an exit code of 128 + 2 = 130.
				Assert.Equal(128 + SigInt, child.ExitCode);
			}
			finally {
				if (!child.HasExited)
					child.Kill();
			}
		}

		[Fact]
		public void WithoutAProcessIdSendsNothing() {
			Assert.Equal(255, RunSendCtrlC());
		}

		[Fact]
		public void ProcessThatNoLongerExistsIsNotSignalled() {
			// The command true exits at once, so its id names a process that has already ended.
			using var gone = Process.Start(new ProcessStartInfo("true") { UseShellExecute = false })!;
			gone.WaitForExit();
			using var bystander = StartWaitingChild();
			try {
				Assert.Equal(255, RunSendCtrlC(gone.Id.ToString()));
				// The bystander is still running after 500 ms, so no other process was signalled.
				Assert.False(bystander.WaitForExit(500));
			}
			finally {
				bystander.Kill();
			}
		}

	}

}
