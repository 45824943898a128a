using System;
using System.Diagnostics;
using System.IO;
using MySql.Data.MySqlClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// A temporary folder to run SimInst.exe in as a user does, holding the sample's payload and
	/// the stand-ins' state, with its message boxes answered by clicking their buttons on the X
	/// display (xdotool).
	/// </summary>
	public class Sandbox : IDisposable
	{
		public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
		public const string Guid = "{6F1C2B7E-3D4A-4E8B-9C1D-2A5B7E9F0C31}";
		public readonly string Dir = Path.Combine(Path.GetTempPath(), "siminst-test-" + System.Guid.NewGuid().ToString("N"));

		public Sandbox()
		{
			Directory.CreateDirectory(Dir);
			Assert.Equal(0, Shell("cp", "-r", Path.Combine(Bin, "Payload"), Dir));
		}

		public string ProdDir
		{
			get{return Path.Combine(Dir, "SimInst", Guid);}
		}

		public string State(string name)
		{
			return Path.Combine(Dir, "state", name);
		}

		/// <summary>
		/// A package folder in the sandbox: SimInst.exe and its libraries, with the files of
		/// tests/data/name.
		/// </summary>
		public string Package(string name)
		{
			string package = Path.Combine(Dir, name);
			Directory.CreateDirectory(package);
			foreach(string file in Directory.GetFiles(Bin, "*.dll"))
				File.Copy(file, Path.Combine(package, Path.GetFileName(file)));
			File.Copy(Path.Combine(Bin, "SimInst.exe"), Path.Combine(package, "SimInst.exe"));
			Assert.Equal(0, Shell("cp", "-r", Path.Combine(Bin, "data", name) + "/.", package));
			return package;
		}

		/// <summary>
		/// Runs mono exe args from the sandbox and clicks the buttons named in answers, in turn.
		/// </summary>
		public void Run(string exe, string args, params string[] answers)
		{
			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + args);
			info.UseShellExecute = false;
			info.WorkingDirectory = Dir;
			info.EnvironmentVariables["SIMINST_STUBS"] = Path.Combine(Dir, "state");
			using(Process process = Process.Start(info))
			{
				try
				{
					foreach(string answer in answers)
						Click(answer);
					Assert.True(process.WaitForExit(60000), "SimInst.exe did not end");
				}
				finally
				{
					if(!process.HasExited)
						process.Kill();
				}
			}
		}

		/// <summary>
		/// Waits for the button to show, then a second more, as a click on a window that has just
		/// shown may be lost. xdotool fails when a window goes away while it searches, so it is
		/// asked again.
		/// </summary>
		public static void Click(string button)
		{
			for(int attempt = 1; Shell("timeout", "60", "xdotool", "search", "--sync", "--onlyvisible", "--name", "^" + button + "$", "sleep", "1", "mousemove", "--window", "%1", "5", "5", "click", "1") != 0; attempt++)
				Assert.True(attempt < 3, "no button " + button);
		}

		public static object Query(string sql)
		{
			using(MySqlConnection conn = new MySqlConnection("Server=localhost;Database=siminst;User ID=siminst;Password=siminst"))
			{
				conn.Open();
				return new MySqlCommand(sql, conn).ExecuteScalar();
			}
		}

		private static int Shell(string file, params string[] args)
		{
			ProcessStartInfo info = new ProcessStartInfo(file, string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\"")));
			info.UseShellExecute = false;
			using(Process process = Process.Start(info))
			{
				process.WaitForExit();
				return process.ExitCode;
			}
		}

		public void Dispose()
		{
			Directory.Delete(Dir, true);
		}
	}
}
