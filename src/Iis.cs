/*
 * Creates, finds and deletes IIS web sites and virtual directories through the DirectoryServices
 * metabase provider, all from the shared static Root entry. A site is handled as its ROOT virtual
 * directory: CreateSite and GetSite return it, and DeleteSite removes its parent.
 */
using System.DirectoryServices;

namespace SimInst
{
	public class Iis
	{
		public const string RootPath = "IIS://localhost/W3SVC";
		public static readonly DirectoryEntry Root = new DirectoryEntry(Iis.RootPath);

		public static DirectoryEntry CreateSite(ref string name, string ip, string port, string host, string comment, string defaultDoc, string path)
		{
			// A non-empty name returns the existing site's ROOT directory, and the other arguments
			// go unused.
			if(name != null && name.Length > 0)
				return Root.Children.Find(name + "/ROOT", "IIsWebVirtualDir");

			string serverBinding = ip + ":" + port + ":" + host;
			// The new id goes back to the caller through ref.
			name = GetNewSiteId().ToString();

			DirectoryEntry web = Root.Children.Add(name, "IIsWebServer");
			web.CommitChanges();
			Root.CommitChanges();
			web.Properties["ServerComment"].Value = comment;
			web.Properties["DefaultDoc"].Value = defaultDoc;
			web.Properties["ServerBindings"].Value = serverBinding;
			web.Properties["AuthFlags"].Value = 5; // Anonymous, NTLM
			web.CommitChanges();

			DirectoryEntry vd = web.Children.Add("ROOT", "IIsWebVirtualDir");
			vd.Invoke("AppCreate", true);
			vd.CommitChanges();
			web.CommitChanges();

			vd.Properties["Path"].Value = path;
			vd.Properties["AccessFlags"].Value = 513; // Read, Script
			vd.Properties["DefaultDoc"].Value = defaultDoc;
			vd.Properties["AuthFlags"].Value = 5; // Anonymous, NTLM
			vd.CommitChanges();
			web.Dispose();

			return vd;
		}

		public static DirectoryEntry CreateDir(DirectoryEntry site, string name, string path, string defaultDoc)
		{
			DirectoryEntry vd =	site.Children.Add(name, "IIsWebVirtualDir");
			vd.Invoke("AppCreate", true);
			vd.CommitChanges();
			site.CommitChanges();

			vd.Properties["Path"].Value = path;
			vd.Properties["AccessFlags"].Value = 513; // Read, Script
			vd.Properties["DefaultDoc"].Value = defaultDoc;
			vd.Properties["AuthFlags"].Value = 5; // Anonymous, NTLM
			vd.CommitChanges();

			return vd;
		}

		public static DirectoryEntry GetSite(string name)
		{
			return Root.Children.Find(name + "/ROOT", "IIsWebVirtualDir");
		}

		public static void DeleteSite(DirectoryEntry site)
		{
			// The parent of a ROOT directory is the whole site, so the site is removed along with
			// everything beneath it.
			Root.Children.Remove(site.Parent);
			Root.CommitChanges();
		}

		public static void DeleteDir(DirectoryEntry site, string name)
		{
			DirectoryEntry dir = site.Children.Find(name, "IIsWebVirtualDir");
			if(dir != null)
			{
				site.Invoke("Delete", new object[] { "IIsWebVirtualDir", name } );
				site.CommitChanges();
				dir.Dispose();
			}
		}

		private static int GetNewSiteId()
		{
			// Ids are probed upward from 1; with sites 1 and 2 present, 3 is returned. A check
			// error stops the search at the current id.
			int id = 1;
			while(true)
			{
				try
				{
					if(!DirectoryEntry.Exists(RootPath + "/" + id))
					{
						break;
					}
					else
					{
						id++;
					}
				}
				catch
				{
					break;		// Check exist error
				}
			}
			return id;
		}
	}
}
