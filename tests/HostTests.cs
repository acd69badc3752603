/*
 * Runs the example host as a separate mono process in a scratch folder and checks its exit code,
 * its combined output and the proxy file left beside it. Lay copies the host, the wrapper assembly
 * and the template from the test's base directory into a new random temp folder. Run starts the
 * host there and captures what it prints. The tests cover a first run, a run without the template,
 * the rebuild decision by file times, and a template that fails to compile.
 */
using System.IO;
using Xunit;

namespace Subassembly{
	// Each test lays the example host's files in a fresh folder and starts it under mono, as a user does.
	public class HostTests{
		const string Proxy = "b365b55da47a4069b1cfbfd9f0073ce8_Proxy.dll";
		const string Template = "ProxyDllTemplate.tpl";

		static string Lay(){
			string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(dir);
			foreach(string file in new[]{"Host.exe", "Brest_Wall.dll", Template})
				File.Copy(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(dir, file));
			return dir;
		}

		static int Run(string dir, out string output){
			System.Diagnostics.Process process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("mono", Path.Combine(dir, "Host.exe")){
				UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true});
			// Standard output comes first, then standard error, so one Contains check sees both
			// streams.
			output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
			// ExitCode can only be read once the process has exited.
			process.WaitForExit();
			return process.ExitCode;
		}

		[Fact]
		public void FirstLoadBuildsProxyAndForwardsTheFourCalls(){
			string dir = Lay(), output;
			Assert.Equal(0, Run(dir, out output));
			foreach(string method in new[]{"GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw"})
				Assert.Contains(method + " Brest_Wall b365b55da47a4069b1cfbfd9f0073ce8 13.3.854.0", output);
			Assert.True(File.Exists(Path.Combine(dir, Proxy)));
		}

		[Fact]
		public void ExistingProxyIsLoadedWhenNoTemplateIsBesideTheHost(){
			string dir = Lay(), output;
			// This first run creates the proxy, and its result is not checked.
			Run(dir, out output);
			File.Delete(Path.Combine(dir, Template));
			Assert.Equal(0, Run(dir, out output));
			Assert.Contains("Draw Brest_Wall b365b55da47a4069b1cfbfd9f0073ce8 13.3.854.0", output);
		}

		[Theory]
		[InlineData(-1, true)]
		[InlineData(0, false)]
		public void ProxyIsRebuiltOnlyWhenOlderThanTemplate(int seconds, bool rebuilt){
			string dir = Lay(), output, proxy = Path.Combine(dir, Proxy);
			System.DateTime time = new System.DateTime(2020, 1, 1);
			File.WriteAllText(proxy, "old");
			// With -1 the proxy is one second older than the template and should be rebuilt; with
			// 0 the times are equal and it should be kept.
			File.SetLastWriteTime(proxy, time.AddSeconds(seconds));
			File.SetLastWriteTime(Path.Combine(dir, Template), time);
			Run(dir, out output);
			// A rebuild shows as a write time that differs from the one set above.
			Assert.Equal(rebuilt, File.GetLastWriteTime(proxy) != time.AddSeconds(seconds));
		}

		[Fact]
		public void TemplateThatDoesNotCompileFailsWithItsErrorsAndLeavesNoProxy(){
			string dir = Lay(), output;
			File.WriteAllText(Path.Combine(dir, Proxy), "old");
			// Dating the stale proxy early keeps it older than the template written next, so a
			// rebuild is attempted.
			File.SetLastWriteTime(Path.Combine(dir, Proxy), new System.DateTime(2020, 1, 1));
			File.WriteAllText(Path.Combine(dir, Template), "class {");
			Assert.NotEqual(0, Run(dir, out output));
			Assert.Contains("Failed to compile assembly from source!", output);
			Assert.Contains("error CS1001", output);
			// The failed build must also remove the stale proxy.
			Assert.False(File.Exists(Path.Combine(dir, Proxy)));
		}
	}
}
