/*
 * Builds the main window in-process on the sample SimInst.xml and checks its tab titles, the
 * Summary text and the initial panel values. It then edits panels and checks that the edits reach
 * the SimInst.SimInst.Doc document. The constructor shows the form and pumps events once before
 * finding the single TabControl. Dispose resets FormMain.Instance to null. The edit test restores
 * every attribute it changes in finally, because Doc is reached statically.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using SimInst;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Opening the window and editing on its tabs, on the sample SimInst.xml, which the build puts
	/// beside the runner.
	/// </summary>
	public class WindowTests : IDisposable
	{
		private readonly FormMain form = new FormMain();
		private readonly TabControl tabs;

		public WindowTests()
		{
			form.Show();
			Application.DoEvents();
			tabs = form.Controls.OfType<TabControl>().Single();
		}

		public void Dispose()
		{
			// Events are pumped once more so the window is gone before a later test looks for its
			// buttons on the display.
			form.Dispose();
			Application.DoEvents();
			FormMain.Instance = null;
		}

		private string Summary
		{
			// The Summary text is split on newlines and checked line by line, with leading tabs
			// marking nesting under a component.
			get{return tabs.TabPages[0].Controls[0].Text;}
		}

		[Fact]
		public void OpensWithSummaryAndATabPerComponentAndSql()
		{
			Assert.Equal("\"SimShop 1.0\" Installer", form.Text);
			Assert.Equal(new[] { "Summary", "SimShop Server", "SimShop Samples", "Create Product table", "Insert products" },
				tabs.TabPages.Cast<TabPage>().Select(page => page.Text));
			foreach(string line in new[] { "Product Name: SimShop", "Product Version: 1.0", "Component: SimShop Server",
				"Target Directory: SimShop", "\tSimShop Readme", "\tSimShop Order COM", "\tSimShop Mail Service",
				"\tVirtual Site: SimShop Site", "\t\tVirtual Dir: docs", "\t\tVirtual Dir: simshop", "\tInsert products",
				"Component: SimShop Samples", "Target Directory: SimShopSamples" })
				Assert.Contains(line, Summary.Split('\n'));
			Assert.Equal("SimShop", ((PathPanel)tabs.TabPages[1].Controls[0]).tbPath.Text);
			// Tab 3 holds the first Sql's connection panel, and its integrated security box starts
			// disabled.
			ConnInfoPanel conn = (ConnInfoPanel)tabs.TabPages[3].Controls[0];
			Assert.Equal("siminst", conn.tbDatabase.Text);
			Assert.False(conn.cbIS.Enabled);
		}

		[Fact]
		public void EditsReachSummaryAndAnEmptyDirIsRefused()
		{
			XmlElement comp = (XmlElement)SimInst.SimInst.Doc.SelectSingleNode("/SimInst/Component");
			XmlElement sql = (XmlElement)comp.SelectSingleNode("Sqls/Sql");
			PathPanel path = (PathPanel)tabs.TabPages[1].Controls[0];
			ConnInfoPanel conn = (ConnInfoPanel)tabs.TabPages[3].Controls[0];
			try
			{
				// The surrounding spaces are expected to be trimmed when the edit is saved.
				path.tbPath.Text = " Edited ";
				conn.tbServer.Text = "dbhost";
				conn.cbIS.Checked = true;
				Assert.False(conn.tbUserId.Enabled || conn.tbPassword.Enabled);
				// Leaving the tab and returning is what commits the panel edits. Checking
				// integrated security disables the user id and password boxes.
				tabs.SelectedIndex = 3;
				tabs.SelectedIndex = 0;
				Assert.Contains("Target Directory: Edited", Summary.Split('\n'));
				Assert.Equal("dbhost", sql.GetAttribute("Server"));
				Assert.Equal("True", sql.GetAttribute("IntegratedSecurity"));

				path.tbPath.Text = "";
				// The empty directory raises a message box that blocks this thread, so OK is
				// clicked from another thread. Afterwards the component tab stays selected and
				// TargetDir keeps its last accepted value.
				Thread click = new Thread(() => Sandbox.Click("OK"));
				click.Start();
				tabs.SelectedIndex = 2;
				tabs.SelectedIndex = 0;
				click.Join();
				Assert.Same(tabs.TabPages[1], tabs.SelectedTab);
				Assert.Equal("Edited", comp.GetAttribute("TargetDir"));
			}
			finally
			{
				comp.SetAttribute("TargetDir", "SimShop");
				sql.SetAttribute("Server", "localhost");
				sql.SetAttribute("IntegratedSecurity", "False");
			}
		}
	}
}
