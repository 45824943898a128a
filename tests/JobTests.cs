/*
 * Runs SimInst.exe end to end in a fresh Sandbox per test, the way a user would. Each test then
 * checks what the run left: files in the sandbox, the metabase.xml and services folder in its
 * state folder, the database and the registry uninstall key. Message boxes are answered by naming
 * their buttons in the order they appear, so each answers list must match the dialogs that run
 * shows. Wherever an update or uninstall is checked, an install runs first inside the same test.
 */
using System.IO;
using System.Xml;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The window's install and the command-line jobs: SimInst.exe run as a user runs it, from a
	/// sandbox, on the sample package and on tests/data/update, a later version of it.
	/// </summary>
	public class JobTests : System.IDisposable
	{
		/// <summary>
		/// Install creates this key under the sample's product Guid, and uninstall removes it, as
		/// the assertions below expect.
		/// </summary>
		private const string UninstallKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + Sandbox.Guid;
		private static readonly string Exe = Path.Combine(Sandbox.Bin, "SimInst.exe");
		private readonly Sandbox box = new Sandbox();

		public void Dispose()
		{
			box.Dispose();
		}

		private string InDir(string path)
		{
			return Path.Combine(box.Dir, path);
		}

		private XmlDocument Load(string path)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(path);
			return doc;
		}

		/// <summary>
		/// The file is read again on each get, so it shows the state after the last run.
		/// </summary>
		private XmlDocument Metabase
		{
			get{return Load(box.State("metabase.xml"));}
		}

		/// <summary>
		/// This is the Ver attribute of the SimInst.xml copy saved in the product folder.
		/// </summary>
		private string SavedVer
		{
			get{return Load(Path.Combine(box.ProdDir, "SimInst.xml")).DocumentElement.GetAttribute("Ver");}
		}

		[Fact]
		public void InstallFromTheWindow()
		{
			// Empty arguments open the window. The answers click Install, acknowledge the finish
			// message, then close the window.
			box.Run(Exe, "", "&Install", "OK", "&Close");
			Assert.True(File.Exists(InDir("SimShop/www/docs/index.htm")));
			Assert.Equal("1.0", SavedVer);
		}

		[Fact]
		public void InstallFromTheCommandLine()
		{
			box.Run(Exe, "install", "OK");

			Assert.True(File.Exists(InDir("SimShop/readme.txt")));
			Assert.True(File.Exists(InDir("SimShop/www/docs/index.htm")));
			// Shortcut files hold one Field=value line per field, so a line check shows where each
			// shortcut points.
			Assert.Contains("TargetPath=SimShop/bin/console.exe", File.ReadAllLines(InDir("SimShop Console.lnk")));
			Assert.Contains("TargetPath=SimShop/readme.txt", File.ReadAllLines(InDir("SimShop Readme.lnk")));
			// regsvr32.txt lists registered files one full path per line, so it must equal exactly
			// the one order.dll.
			Assert.Equal(new[] { InDir("SimShop/bin/order.dll") }, File.ReadAllLines(box.State("regsvr32.txt")));
			Assert.Contains("StartType=3", File.ReadAllLines(box.State("services/SimShopOrder")));
			Assert.Contains("StartType=2", File.ReadAllLines(box.State("services/SimShopMail")));

			XmlDocument metabase = Metabase;
			// A fresh metabase holds only site 1, so the new site takes id 2. The next assertions
			// show id 2 is also written back into the saved SimInst.xml.
			Assert.Equal(2, metabase.SelectNodes("//IIsWebServer").Count);
			Assert.NotNull(metabase.SelectSingleNode("//IIsWebServer[@Name='2'][@ServerComment='SimShop Site']/IIsWebVirtualDir[@Name='ROOT']/IIsWebVirtualDir[@Name='docs']"));
			Assert.NotNull(metabase.SelectSingleNode("//IIsWebServer[@Name='1'][@ServerComment='Default Web Site']/IIsWebVirtualDir[@Name='ROOT']/IIsWebVirtualDir[@Name='simshop']"));
			Assert.Equal("2", Load(Path.Combine(box.ProdDir, "SimInst.xml")).SelectSingleNode("//Site[@Name='SimShop Site']/@Id").Value);
			Assert.True(File.Exists(Path.Combine(box.ProdDir, "SimInst.exe")));

			Assert.Equal(2L, Sandbox.Query("SELECT COUNT(*) FROM Product"));
			using(RegistryKey key = Registry.LocalMachine.OpenSubKey(UninstallKey))
			{
				Assert.Equal("SimShop", key.GetValue("DisplayName"));
				Assert.Equal(1, key.GetValue("NoModify"));
				Assert.Equal(1, key.GetValue("NoRepair"));
				Assert.Equal(Path.Combine("SimInst", Sandbox.Guid, "SimInst.exe") + " uninstall", key.GetValue("UninstallString"));
			}
			Assert.False(Directory.Exists(InDir("SimShopSamples")));
		}

		[Fact]
		public void UninstallFromTheSavedCopy()
		{
			box.Run(Exe, "install", "OK");
			string saved = Path.Combine(box.ProdDir, "SimInst.exe");
			// The two entries are the saved SimInst.xml and SimInst.exe, and the uninstall below
			// runs from that copy.
			Assert.Equal(2, Directory.GetFileSystemEntries(box.ProdDir).Length);

			// Answering No to the confirmation leaves the install in place.
			box.Run(saved, "uninstall", "No");
			Assert.True(Directory.Exists(InDir("SimShop")));

			box.Run(saved, "uninstall", "Yes", "OK");
			Assert.False(Directory.Exists(InDir("SimShop")));
			Assert.False(File.Exists(InDir("SimShop Console.lnk")) || File.Exists(InDir("SimShop Readme.lnk")));
			Assert.Empty(File.ReadAllLines(box.State("regsvr32.txt")));
			Assert.Empty(Directory.GetFiles(box.State("services")));
			XmlDocument metabase = Metabase;
			// Only site 1 remains, and its ROOT has no child dirs, as in a fresh metabase.
			Assert.Single(metabase.SelectNodes("//IIsWebServer[@Name='1']/IIsWebVirtualDir[@Name='ROOT'][not(*)]"));
			Assert.Single(metabase.SelectNodes("//IIsWebServer"));
			Assert.Null(Registry.LocalMachine.OpenSubKey(UninstallKey));
		}

		[Fact]
		public void UpdateAddsOnlyWhatIsNew()
		{
			box.Run(Exe, "install", "OK");
			box.Run(Path.Combine(box.Package("update"), "SimInst.exe"), "update", "OK");

			Assert.True(File.Exists(InDir("SimShopReports/bin/report.dll")));
			Assert.Contains("TargetPath=SimShop/bin/report.dll", File.ReadAllLines(InDir("SimShop Report.lnk")));
			// The update keeps order.dll registered and adds report.dll after it.
			Assert.Equal(new[] { InDir("SimShop/bin/order.dll"), InDir("SimShop/bin/report.dll") }, File.ReadAllLines(box.State("regsvr32.txt")));
			Assert.Equal(3, Directory.GetFiles(box.State("services")).Length);
			XmlDocument metabase = Metabase;
			Assert.Equal(3, metabase.SelectNodes("//IIsWebServer").Count);
			Assert.NotNull(metabase.SelectSingleNode("//IIsWebServer[@Name='3'][@ServerComment='SimShop Report Site']"));
			Assert.NotNull(metabase.SelectSingleNode("//IIsWebServer[@Name='2']/IIsWebVirtualDir[@Name='ROOT']/IIsWebVirtualDir[@Name='reports']"));
			// Only three rows remain after the update, where the install left two.
			Assert.Equal("Pen,Ink,Nib", Sandbox.Query("SELECT GROUP_CONCAT(Name ORDER BY Id) FROM Product"));

			XmlDocument saved = Load(Path.Combine(box.ProdDir, "SimInst.xml"));
			// The saved description now holds the union of both versions: three shortcuts,
			// services, Sqls and components, with the report site at id 3.
			Assert.Equal("1.1", saved.DocumentElement.GetAttribute("Ver"));
			Assert.Equal(3, saved.SelectNodes("//Shortcut").Count);
			Assert.Equal(3, saved.SelectNodes("//Service").Count);
			Assert.Equal("3", saved.SelectSingleNode("//Site[@Name='SimShop Report Site']/@Id").Value);
			Assert.Equal(2, saved.SelectNodes("//Site[@Name='SimShop Site']/Dir").Count);
			Assert.Equal(3, saved.SelectNodes("//Sql").Count);
			Assert.Equal(3, saved.SelectNodes("/SimInst/Component").Count);
			Assert.False(Directory.Exists(InDir("SimShopSamples")));
		}

		[Fact]
		public void UpdateIsRefusedWithoutAnInstallOrAHigherVersion()
		{
			// With nothing installed, update shows its message and creates no product folder.
			box.Run(Exe, "update", "OK");
			Assert.False(Directory.Exists(InDir("SimInst")));

			box.Run(Exe, "install", "OK");
			// Updating with the same version is refused. The deleted file is not restored and Ver
			// stays 1.0.
			File.Delete(InDir("SimShop/readme.txt"));
			box.Run(Exe, "update", "OK");
			Assert.False(File.Exists(InDir("SimShop/readme.txt")));
			Assert.Equal("1.0", SavedVer);
		}

		[Fact]
		public void UpdateNoUIUpdatesSilentlyOrDoesNothing()
		{
			string update = Path.Combine(box.Package("update"), "SimInst.exe");
			// No answers are given, as updatenoui shows no message box in either case.
			box.Run(update, "updatenoui");
			Assert.False(Directory.Exists(InDir("SimInst")));

			box.Run(Exe, "install", "OK");
			box.Run(update, "updatenoui");
			Assert.Equal("1.1", SavedVer);
			Assert.True(File.Exists(InDir("SimShopReports/bin/report.dll")));
		}
	}
}
