/*
 * Calls the library classes in-process rather than through SimInst.exe. DbTests runs DB.ExecSql
 * against the siminst MariaDB database. HostTests drives Iis, SC and DeleteWeb against metabase
 * and service state in a per-test temp folder. HostTests points SIMINST_STUBS at that folder in
 * its constructor and clears and deletes it in Dispose, so each test starts from the default
 * metabase with only site 1.
 */
using System;
using System.DirectoryServices;
using System.IO;
using MySql.Data.MySqlClient;
using SimInst;
using Xunit;

namespace Tests
{
	/// <summary>
	/// DB.ExecSql on MariaDB.
	/// </summary>
	public class DbTests
	{
		/// <summary>
		/// This counts the server connections open for the siminst user.
		/// </summary>
		private const string Connections = "SELECT COUNT(*) FROM information_schema.PROCESSLIST WHERE USER = 'siminst'";

		[Fact]
		public void ExecSqlRunsAMySqlScript()
		{
			DB.ExecSql("MySql", "localhost", "siminst", false, "siminst", "siminst",
				"DROP TABLE IF EXISTS DbTest; CREATE TABLE DbTest (Id INT); INSERT INTO DbTest VALUES (1), (2)");
			Assert.Equal(2L, Sandbox.Query("SELECT COUNT(*) FROM DbTest"));

			// Each connection is handed back, so the next script and Query use it again.
			long open = (long)Sandbox.Query(Connections);
			DB.ExecSql("MySql", "localhost", "siminst", false, "siminst", "siminst", "SELECT 1");
			DB.ExecSql("MySql", "localhost", "siminst", false, "siminst", "siminst", "SELECT 1");
			// Two more scripts must not raise the count above its earlier value.
			Assert.True((long)Sandbox.Query(Connections) <= open);
		}

		[Fact]
		public void ExecSqlRaisesOnAWrongPassword()
		{
			Assert.Throws<MySqlException>(() => DB.ExecSql("MySql", "localhost", "siminst", false, "siminst", "wrong", "SELECT 1"));
		}

		[Fact]
		public void ExecSqlDoesNothingForAnUnknownDbType()
		{
			Sandbox.Query("DROP TABLE IF EXISTS DbUnknown");
			// An unknown db type returns without error and without running the script, so the
			// table stays absent.
			DB.ExecSql("Access", "localhost", "siminst", false, "siminst", "siminst", "CREATE TABLE DbUnknown (Id INT)");
			Assert.Equal(0L, Sandbox.Query("SELECT COUNT(*) FROM information_schema.tables WHERE table_name = 'DbUnknown'"));
		}
	}

	/// <summary>
	/// Iis and SC on a fresh state folder of the stand-ins.
	/// </summary>
	public class HostTests : IDisposable
	{
		private readonly string state = Path.Combine(Path.GetTempPath(), "siminst-test-" + Guid.NewGuid().ToString("N"));

		public HostTests()
		{
			Environment.SetEnvironmentVariable("SIMINST_STUBS", state);
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("SIMINST_STUBS", null);
			if(Directory.Exists(state))
				Directory.Delete(state, true);
		}

		[Fact]
		public void CreateSiteGivesTheNextFreeIdOrReturnsTheGivenSitesRoot()
		{
			// An empty id asks for a new site, and with only site 1 present the new site gets id
			// 2.
			string id = "";
			Iis.CreateSite(ref id, "", "8080", "", "Shop", "index.htm", "/srv/shop");
			Assert.Equal("2", id);

			// A given existing id reuses that site, so no site 3 appears. The returned entry is
			// its ROOT, and CreateDir adds shop under it.
			id = "1";
			DirectoryEntry root = Iis.CreateSite(ref id, "", "8081", "", "Other", "", "/srv/other");
			Assert.Equal("1", id);
			Assert.False(DirectoryEntry.Exists(Iis.RootPath + "/3"));
			Iis.CreateDir(root, "shop", "/srv/shop", "");
			Assert.True(DirectoryEntry.Exists(Iis.RootPath + "/1/ROOT/shop"));
		}

		[Fact]
		public void DeleteWebRemovesTheDirsButNeverSite1()
		{
			Iis.CreateDir(Iis.GetSite("1"), "simshop", "/srv/shop", "");
			// The dir added under site 1 is removed while site 1's ROOT remains.
			SimInst.SimInst.DeleteWeb("{A1E4C6D2-7B3F-4A9E-8D15-3C2B6F7A9E01}");
			Assert.False(DirectoryEntry.Exists(Iis.RootPath + "/1/ROOT/simshop"));
			Assert.True(DirectoryEntry.Exists(Iis.RootPath + "/1/ROOT"));
		}

		[Fact]
		public void InstallServiceRefusesADuplicateAndUninstallRemovesIt()
		{
			SC.InstallService("SimInstTest", "SimInst Test", 3, "/srv/test.exe", "");
			// A second install under the same name throws. After the uninstall, a second uninstall
			// throws because the service can no longer be opened.
			Assert.Throws<Exception>(() => SC.InstallService("SimInstTest", "SimInst Test", 2, "/srv/test.exe", ""));
			SC.UninstallService("SimInstTest");
			Assert.Throws<Exception>(() => SC.UninstallService("SimInstTest"));
		}
	}
}
