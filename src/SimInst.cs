/*
 * Installs, uninstalls and updates a product described by an XML manifest, SimInst.xml beside the
 * running executable, whose Component elements list files, shortcuts, COM servers, Windows
 * services, IIS sites and SQL scripts. Install and Uninstall walk the components whose Install
 * attribute is true and run fixed per-kind steps in opposite orders. Update compares the manifest
 * with the record saved in ProdDir by the earlier run; for shortcuts, COM servers, services, sites
 * and SQL it acts only on Guids absent from that record and appends them to it before saving.
 * Every step reports progress through SetLabel, SetMax and Step, which reach FormMain.Instance
 * when a form exists and do nothing otherwise. Manifest and record are loaded lazily and cached in
 * static fields that all methods share.
 */
using System;
using System.Data.OleDb;
using System.Data;
using System.IO;
using System.Diagnostics;
using System.DirectoryServices;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Xml;
using Microsoft.Win32;

namespace SimInst
{
	/// <summary>
	/// Delegate types that let the static helpers below call FormMain's SetLabel, SetMax, Step and
	/// Finish through Control.Invoke on the form's thread.
	/// </summary>
	public delegate void StringDelegate(string str);
	public delegate void IntDelegate(int i);
	public delegate void VoidDelegate();

	/// <summary>
	/// Sequential layout keeps the seven int fields in declared order, matching the Win32
	/// SERVICE_STATUS structure for marshalling to native code.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct ServiceStatus
	{
		public int ServiceType;
		public int CurrentState;
		public int ControlsAccepted;
		public int Win32ExitCode;
		public int ServiceSpecificExitCode;
		public int CheckPoint;
		public int WaitHint;
	};

	public class SimInst
	{
		/// <summary>
		/// Cached manifest, loaded on first access from the startup folder; a missing or malformed
		/// file makes that first access throw.
		/// </summary>
		private static XmlDocument _doc;
		public static XmlDocument Doc
		{
			get
			{
				if(_doc==null)
				{
					_doc=new XmlDocument();
					_doc.Load(Path.Combine(Application.StartupPath,"SimInst.xml"));
				}

				return _doc;
			}
		}

		/// <summary>
		/// Cached record of the earlier install, read from ProdDir, which is derived from Doc's
		/// Guid, so only a record for the same product Guid is found; it stays null when the file
		/// is absent, and the Old* properties and all update methods rely on it existing.
		/// </summary>
		private static XmlDocument _oldDoc;
		public static XmlDocument OldDoc
		{
			get
			{
				if(_oldDoc==null&&File.Exists(Path.Combine(ProdDir,"SimInst.xml")))
				{
					_oldDoc=new XmlDocument();
					_oldDoc.Load(Path.Combine(ProdDir,"SimInst.xml"));
				}

				return _oldDoc;
			}
		}

		public static string Guid
		{
			get
			{
				return Doc.DocumentElement.GetAttribute("Guid");
			}
		}

		public static string Name
		{
			get
			{
				return Doc.DocumentElement.GetAttribute("Name");
			}
		}

		public static string Ver
		{
			get
			{
				return Doc.DocumentElement.GetAttribute("Ver");
			}
		}

		public static string OldGuid
		{
			get
			{
				return OldDoc.DocumentElement.GetAttribute("Guid");
			}
		}

		public static string OldName
		{
			get
			{
				return OldDoc.DocumentElement.GetAttribute("Name");
			}
		}

		public static string OldVer
		{
			get
			{
				return OldDoc.DocumentElement.GetAttribute("Ver");
			}
			// Changes only the in-memory record; the value reaches disk when SaveSimInst(OldDoc)
			// runs.
			set
			{
				OldDoc.DocumentElement.SetAttribute("Ver",value);
			}
		}

		/// <summary>
		/// Folder under the system directory, for example C:\Windows\system32\SimInst, shared by
		/// all products installed this way.
		/// </summary>
		public static string SimInstDir
		{
			get
			{
				return Path.Combine(Environment.SystemDirectory,"SimInst");
			}
		}

		/// <summary>
		/// One subfolder per product Guid; SaveSimInst puts the executable and manifest copies
		/// here, and the uninstall string points here.
		/// </summary>
		public static string ProdDir
		{
			get
			{
				return Path.Combine(SimInstDir,Guid);
			}
		}

		/// <summary>
		/// Components are processed first, then the Add/Remove entry is written, then the manifest
		/// and executable are saved, so the uninstall string never points at a file that the run
		/// failed to reach.
		/// </summary>
		public static void Install()
		{
			foreach(XmlElement element in Doc.SelectNodes("/SimInst/Component"))
			{
				// bool.Parse accepts only true or false, in any letter case, and throws on any
				// other text, which stops the whole loop.
				if(bool.Parse(element.GetAttribute("Install")))
					InstallComponent(element.GetAttribute("Guid"));
			}

			WriteAddRemove();
			SaveSimInst(Doc);

			MessageBox.Show("Install Finished!");

			Finish();
		}

		/// <summary>
		/// Files are copied first because shortcuts, regsvr32, service paths and site folders all
		/// resolve under TargetDir; SQL scripts run last.
		/// </summary>
		private static void InstallComponent(string guid)
		{
			CopyFiles(guid);
			CreateShortcut(guid);
			RegCom(guid);
			InstServ(guid);
			CreateWeb(guid);
			ExecSql(guid);
		}

		/// <summary>
		/// When started through the uninstall string, the executable runs from ProdDir, so Doc here
		/// is the saved record, including site Ids assigned at install time.
		/// </summary>
		public static void Uninstall()
		{
			foreach(XmlElement element in Doc.SelectNodes("/SimInst/Component"))
			{
				if(bool.Parse(element.GetAttribute("Install")))
					UninstallComponent(element.GetAttribute("Guid"));
			}

			DeleteAddRemove();

			MessageBox.Show("Uninstall Finished!");

			Finish();
		}

		/// <summary>
		/// Reverse of InstallComponent: sites, services and COM registrations are removed while
		/// their files still exist, and the directory is deleted last.
		/// </summary>
		private static void UninstallComponent(string guid)
		{
			DeleteWeb(guid);
			UninstServ(guid);
			UnRegCom(guid);
			DeleteShortcut(guid);
			DeleteFiles(guid);
		}

		/// <summary>
		/// Runs without a message box or Finish so it can be used headless; Update wraps it with
		/// both. It requires OldDoc to be present.
		/// </summary>
		public static void UpdateNoUI()
		{
			XmlElement oldElement;
			foreach(XmlElement element in Doc.SelectNodes("/SimInst/Component"))
			{
				// Components are matched to the earlier install by Guid; one missing from the
				// earlier record is new, so it is installed and its element is copied into OldDoc,
				// making the saved record list it for the next update. One already in the record is
				// updated only if it was installed.
				oldElement=OldDoc.SelectSingleNode("/SimInst/Component[@Guid=\""+element.GetAttribute("Guid")+"\"]") as XmlElement;

				if(oldElement==null)
				{
					if(bool.Parse(element.GetAttribute("Install")))
						InstallComponent(element.GetAttribute("Guid"));

					// ImportNode is needed because a node from Doc cannot be appended to a
					// different XmlDocument; the deep copy carries all child elements.
					OldDoc.DocumentElement.AppendChild(OldDoc.ImportNode(element,true));
				}
				else if(bool.Parse(oldElement.GetAttribute("Install")))
					UpdateComponent(element.GetAttribute("Guid"));
			}

			// The new version is stamped on the record before it is saved.
			OldVer=Ver;

			SaveSimInst(OldDoc);
		}

		/// <summary>
		/// Each Update step except UpdateFiles acts only on child items whose Guid is absent
		/// anywhere in OldDoc and records them there; UpdateFiles copies every file again.
		/// </summary>
		private static void UpdateComponent(string guid)
		{
			UpdateFiles(guid);
			UpdateShortcut(guid);
			UpdateCom(guid);
			UpdateServ(guid);
			UpdateWeb(guid);
			UpdateSql(guid);
		}

		public static void Update()
		{
			UpdateNoUI();

			MessageBox.Show("Update Finished!");

			Finish();
		}

		public static void CopyFiles(string guid)
		{
			// When no component carries this Guid, the method does nothing.
			XmlElement element=Doc.SelectSingleNode("/SimInst/Component[@Guid=\""+guid+"\"]") as XmlElement;
			if(element!=null)
			{
				SetLabel("copy "+element.GetAttribute("Name")+"...");
				// The progress maximum is the recursive file count of the source, matching the one
				// Step that CopyDir calls per file.
				SetMax(element.GetAttribute("SourceDir"));
				CopyDir(element.GetAttribute("SourceDir"),element.GetAttribute("TargetDir"));
			}
		}

		public static void DeleteFiles(string guid)
		{
			XmlElement element=Doc.SelectSingleNode("/SimInst/Component[@Guid=\""+guid+"\"]") as XmlElement;
			if(element!=null)
			{
				SetLabel("delete "+element.GetAttribute("Name")+"...");
				// Files are counted before any are deleted so the maximum matches DeleteDir's Step
				// calls.
				SetMax(element.GetAttribute("TargetDir"));
				DeleteDir(element.GetAttribute("TargetDir"));
			}
		}

		/// <summary>
		/// Target comes from the record rather than the new manifest, so files land where the
		/// earlier install put them even if the manifest's TargetDir changed.
		/// </summary>
		private static void UpdateFiles(string guid)
		{
			XmlElement element=Doc.SelectSingleNode("/SimInst/Component[@Guid=\""+guid+"\"]") as XmlElement;
			XmlElement oldElement=OldDoc.SelectSingleNode("/SimInst/Component[@Guid=\""+guid+"\"]") as XmlElement;
			if(element!=null&&oldElement!=null)
			{
				SetLabel("copy "+element.GetAttribute("Name")+"...");
				SetMax(element.GetAttribute("SourceDir"));
				CopyDir(element.GetAttribute("SourceDir"),oldElement.GetAttribute("TargetDir"));
			}
		}

		/// <summary>
		/// Recursive copy that overwrites existing files and recreates empty subdirectories; Step
		/// is called only for files, never for folders.
		/// </summary>
		public static void CopyDir(string srcPath,string aimPath)
		{
			if(!Directory.Exists(aimPath))
				Directory.CreateDirectory(aimPath);

			string[] entries=Directory.GetFileSystemEntries(srcPath);
			
			foreach(string entry in entries)
			{
				if(Directory.Exists(entry))
					CopyDir(entry,Path.Combine(aimPath,Path.GetFileName(entry)));
				else
				{
					File.Copy(entry,Path.Combine(aimPath,Path.GetFileName(entry)),true);
					Step();
				}
			}
		}

		/// <summary>
		/// Counts files only, recursing into folders: a folder holding a.txt and sub with b.txt and
		/// c.txt gives 3. It throws if the path does not exist.
		/// </summary>
		public static int GetFileCount(string path)
		{
			int count=0;
			string[] entries=Directory.GetFileSystemEntries(path);

			foreach(string entry in entries)
			{
				if(Directory.Exists(entry))
					count+=GetFileCount(entry);
				else
					count++;
			}

			return count;
		}

		/// <summary>
		/// Files are deleted one at a time so progress advances per file; the final recursive
		/// Directory.Delete removes the now-empty folder. A missing aimPath throws from
		/// GetFileSystemEntries.
		/// </summary>
		public static void DeleteDir(string aimPath)
		{
			string[] entries=Directory.GetFileSystemEntries(aimPath);

			foreach(string entry in entries)
			{
				if(Directory.Exists(entry))
					DeleteDir(entry);
				else
				{
					File.Delete(entry);
					Step();
				}
			}
			Directory.Delete(aimPath,true);
		}

		/// <summary>
		/// Shortcuts go into the current user's Start Menu Programs folder as Name plus .lnk, with
		/// TargetPath resolved under the component's TargetDir.
		/// </summary>
		public static void CreateShortcut(string guid)
		{
			XmlNodeList nodeList=Doc.SelectNodes("/SimInst/Component[@Guid=\""+guid+"\"]/Shortcuts/Shortcut");
			SetLabel("create shortcuts...");
			SetMax(nodeList.Count);

			// Windows Script Host shell object, reached through the IWshRuntimeLibrary COM
			// interop, creates and saves the .lnk files.
			IWshRuntimeLibrary.IWshShell wshShell=new IWshRuntimeLibrary.WshShellClass();
			string folderPath=Environment.GetFolderPath(Environment.SpecialFolder.Programs);

			foreach(XmlElement shortcutElement in nodeList)
			{
				IWshRuntimeLibrary.IWshShortcut tmpShortcut=(IWshRuntimeLibrary.IWshShortcut)wshShell.CreateShortcut(Path.Combine(folderPath,shortcutElement.GetAttribute("Name"))+".lnk");

				XmlElement element=Doc.SelectSingleNode("/SimInst/Component[@Guid=\""+guid+"\"]") as XmlElement;

				tmpShortcut.TargetPath=Path.Combine(element.GetAttribute("TargetDir"),shortcutElement.GetAttribute("TargetPath"));
				tmpShortcut.Arguments=shortcutElement.GetAttribute("Arguments");
				tmpShortcut.WorkingDirectory=shortcutElement.GetAttribute("WorkingDirectory");
				// WindowStyle must be integer text; int.Parse throws otherwise.
				tmpShortcut.WindowStyle=int.Parse(shortcutElement.GetAttribute("WindowStyle"));
				tmpShortcut.Description=shortcutElement.GetAttribute("Description");
				// IconLocation is assigned only when the attribute has text, leaving the
				// shortcut's default icon otherwise.
				if(shortcutElement.GetAttribute("IconLocation")!=null&&shortcutElement.GetAttribute("IconLocation").Length!=0)
					tmpShortcut.IconLocation=shortcutElement.GetAttribute("IconLocation");
				tmpShortcut.Hotkey=shortcutElement.GetAttribute("Hotkey");
				tmpShortcut.Save();

				Step();
			}
		}

		public static void DeleteShortcut(string guid)
		{
			XmlNodeList nodeList=Doc.SelectNodes("/SimInst/Component[@Guid=\""+guid+"\"]/Shortcuts/Shortcut");
			SetLabel("delete shortcuts...");
			SetMax(nodeList.Count);
			
			string folderPath=Environment.GetFolderPath(Environment.SpecialFolder.Programs);

			foreach(XmlElement shortcutElement in nodeList)
			{
				// File.Delete does not throw when the shortcut file is already gone.
				File.Delete(Path.Combine(folderPath,shortcutElement.GetAttribute("Name"))+".lnk");

				Step();
			}
		}

		/// <summary>
		/// A shortcut whose Guid appears anywhere in the record is left untouched; a new one is
		/// built with the record's TargetDir and copied under this component, creating its
		/// Shortcuts element if the record lacks one.
		/// </summary>
		public static void UpdateShortcut(string guid)
		{
			XmlNodeList nodeList=Doc.SelectNodes("/SimInst/Component[@Guid=\""+guid+"\"]/Shortcuts/Shortcut");
			SetLabel("create shortcuts...");
			SetMax(nodeList.Count);

			IWshRuntimeLibrary.IWshShell wshShell=new IWshRuntimeLibrary.WshShellClass();
			string folderPath=Environment.GetFolderPath(Environment.SpecialFolder.Programs);

			XmlElement oldShortcutElement;
			foreach(XmlElement shortcutElement in nodeList)
			{
				oldShortcutElement=OldDoc.SelectSingleNode("/SimInst/Component/Shortcuts/Shortcut[@Guid=\""+shortcutElement.GetAttribute("Guid")+"\"]") as XmlElement;

				if(oldShortcutElement==null)
				{
					IWshRuntimeLibrary.IWshShortcut tmpShortcut=(IWshRuntimeLibrary.IWshShortcut)wshShell.CreateShortcut(Path.Combine(folderPath,shortcutElement.GetAttribute("Name"))+".lnk");

					XmlElement element=OldDoc.SelectSingleNode("/SimInst/Component[@Guid=\""+guid+"\"]") as XmlElement;

					tmpShortcut.TargetPath=Path.Combine(element.GetAttribute("TargetDir"),shortcutElement.GetAttribute("TargetPath"));
					tmpShortcut.Arguments=shortcutElement.GetAttribute("Arguments");
					tmpShortcut.WorkingDirectory=shortcutElement.GetAttribute("WorkingDirectory");
					tmpShortcut.WindowStyle=int.Parse(shortcutElement.GetAttribute("WindowStyle"));
					tmpShortcut.Description=shortcutElement.GetAttribute("Description");
					if(shortcutElement.GetAttribute("IconLocation")!=null&&shortcutElement.GetAttribute("IconLocation").Length!=0)
						tmpShortcut.IconLocation=shortcutElement.GetAttribute("IconLocation");
					tmpShortcut.Hotkey=shortcutElement.GetAttribute("Hotkey");
					tmpShortcut.Save();

					XmlElement shortcutsElement=OldDoc.SelectSingleNode("/SimInst/Component[@Guid=\""+guid+"\"]/Shortcuts") as XmlElement;

					if(shortcutsElement==null)
					{
						shortcutsElement=OldDoc.CreateElement("Shortcuts");
						element.AppendChild(shortcutsElement);
					}

					shortcutsElement.AppendChild(OldDoc.ImportNode(shortcutElement,true));
				}

				// Step runs for every listed shortcut, created or not, so progress reaches the
				// maximum set from nodeList.Count.
				Step();
			}
		}

		/// <summary>
		/// regsvr32 runs silently with /s and a quoted path so folders with spaces work; each run
		/// is awaited before the next, and its exit code is not read.
		/// </summary>
		public static void RegCom(string guid)
		{
			XmlNodeList nodeList=Doc.SelectNodes("/SimInst/Component[@Guid=\""+guid+"\"]/RegComs/RegCom");
			SetLabel("register components...");
			SetMax(nodeList.Count);

			foreach(XmlElement regComElement in nodeList)
			{
				Process process=new Process();
				process.StartInfo.FileName="regsvr32.exe";
				XmlElement element=Doc.SelectSingleNode("/SimInst/Component[@Guid=\""+guid+"\"]") as XmlElement;
				process.StartInfo.Arguments="/s \""+Path.Combine(element.GetAttribute("TargetDir"),regComElement.GetAttribute("Path"))+"\"";
				process.EnableRaisingEvents=true;
				process.Start();
				process.WaitForExit();
				process.Dispose();

				Step();
			}
		}

		public static void UnRegCom(string guid)
		{
			XmlNodeList nodeList=Doc.SelectNodes("/SimInst/Component[@Guid=\""+guid+"\"]/RegComs/RegCom");
			SetLabel("unregister components...");
			SetMax(nodeList.Count);

			foreach(XmlElement regComElement in nodeList)
			{
				Process process=new Process();
				process.StartInfo.FileName="regsvr32.exe";
				XmlElement element=Doc.SelectSingleNode("/SimInst/Component[@Guid=\""+guid+"\"]") as XmlElement;
				// /u makes regsvr32 unregister the same quoted path that RegCom registered.
				process.StartInfo.Arguments="/u /s \""+Path.Combine(element.GetAttribute("TargetDir"),regComElement.GetAttribute("Path"))+"\"";
				process.EnableRaisingEvents=true;
				process.Start();
				process.WaitForExit();
				process.Dispose();

				Step();
			}
		}

		/// <summary>
		/// Only COM entries whose Guid is missing from the record are registered, under the
		/// record's TargetDir, and then copied into the record's RegComs element.
		/// </summary>
		public static void UpdateCom(string guid)
		{
			XmlNodeList nodeList=Doc.SelectNodes("/SimInst/Component[@Guid=\""+guid+"\"]/RegComs/RegCom");
			SetLabel("register components...");
			SetMax(nodeList.Count);

			XmlElement oldRegComElement;
			foreach(XmlElement regComElement in nodeList)
			{
				oldRegComElement=OldDoc.SelectSingleNode("/SimInst/Component/RegComs/RegCom[@Guid=\""+regComElement.GetAttribute("Guid")+"\"]") as XmlElement;

				if(oldRegComElement==null)
				{
					Process process=new Process();
					process.StartInfo.FileName="regsvr32.exe";
					XmlElement element=OldDoc.SelectSingleNode("/SimInst/Component[@Guid=\""+guid+"\"]") as XmlElement;
					process.StartInfo.Arguments="/s \""+Path.Combine(element.GetAttribute("TargetDir"),regComElement.GetAttribute("Path"))+"\"";
					process.EnableRaisingEvents=true;
					process.Start();
					process.WaitForExit();
					process.Dispose();

					XmlElement regComsElement=OldDoc.SelectSingleNode("/SimInst/Component[@Guid=\""+guid+"\"]/RegComs") as XmlElement;

					if(regComsElement==null)
					{
						regComsElement=OldDoc.CreateElement("RegComs");
						element.AppendChild(regComsElement);
					}

					regComsElement.AppendChild(OldDoc.ImportNode(regComElement,true));
				}

				Step();
			}
		}

		public static void InstServ(string guid)
		{
			XmlNodeList nodeList=Doc.SelectNodes("/SimInst/Component[@Guid=\""+guid+"\"]/Services/Service");
			SetLabel("install windows services...");
			SetMax(nodeList.Count);
			
			int startType;
			foreach(XmlElement serviceElement in nodeList)
			{
				// Manual gives start type 3; any other StartType value, including none, gives 2.
				startType=2;
				if(serviceElement.GetAttribute("StartType")=="Manual")
					startType=3;
				XmlElement element=Doc.SelectSingleNode("/SimInst/Component[@Guid=\""+guid+"\"]") as XmlElement;
				// Passes ServiceName, the Name attribute, the start type, the executable path
				// under TargetDir and the Dependencies text unchanged.
				SC.InstallService(serviceElement.GetAttribute("ServiceName"),serviceElement.GetAttribute("Name"),startType,Path.Combine(element.GetAttribute("TargetDir"),serviceElement.GetAttribute("Path")),serviceElement.GetAttribute("Dependencies"));

				Step();
			}
		}

		public static void UninstServ(string guid)
		{
			XmlNodeList nodeList=Doc.SelectNodes("/SimInst/Component[@Guid=\""+guid+"\"]/Services/Service");
			SetLabel("uninstall windows services...");
			SetMax(nodeList.Count);

			foreach(XmlElement serviceElement in nodeList)
			{
				// Services are removed by ServiceName alone.
				SC.UninstallService(serviceElement.GetAttribute("ServiceName"));

				Step();
			}
		}

		public static void UpdateServ(string guid)
		{
			XmlNodeList nodeList=Doc.SelectNodes("/SimInst/Component[@Guid=\""+guid+"\"]/Services/Service");
			SetLabel("install windows services...");
			SetMax(nodeList.Count);

			XmlElement oldServiceElement;
			int startType;
			foreach(XmlElement serviceElement in nodeList)
			{
				// Service Guids are matched across every component in the record, not only this
				// one.
				oldServiceElement=OldDoc.SelectSingleNode("/SimInst/Component/Services/Service[@Guid=\""+serviceElement.GetAttribute("Guid")+"\"]") as XmlElement;

				if(oldServiceElement==null)
				{
					startType=2;
					if(serviceElement.GetAttribute("StartType")=="Manual")
						startType=3;
					XmlElement element=OldDoc.SelectSingleNode("/SimInst/Component[@Guid=\""+guid+"\"]") as XmlElement;
					SC.InstallService(serviceElement.GetAttribute("ServiceName"),serviceElement.GetAttribute("Name"),startType,Path.Combine(element.GetAttribute("TargetDir"),serviceElement.GetAttribute("Path")),serviceElement.GetAttribute("Dependencies"));

					XmlElement servicesElement=OldDoc.SelectSingleNode("/SimInst/Component[@Guid=\""+guid+"\"]/Services") as XmlElement;

					if(servicesElement==null)
					{
						servicesElement=OldDoc.CreateElement("Services");
						element.AppendChild(servicesElement);
					}

					servicesElement.AppendChild(OldDoc.ImportNode(serviceElement,true));
				}

				Step();
			}
		}

		/// <summary>
		/// Iis.CreateSite takes Id by ref and may replace it; the returned Id is written back into
		/// Doc, which Install then saves, so a later uninstall can find the site.
		/// </summary>
		public static void CreateWeb(string guid)
		{
			XmlNodeList nodeList=Doc.SelectNodes("/SimInst/Component[@Guid=\""+guid+"\"]/Sites/Site");
			SetLabel("create web sites and virtual dirs...");
			SetMax(nodeList.Count);

			string id;
			XmlElement element;
			DirectoryEntry site;
			foreach(XmlElement siteElement in nodeList)
			{
				id=siteElement.GetAttribute("Id");
				element=Doc.SelectSingleNode("/SimInst/Component[@Guid=\""+guid+"\"]") as XmlElement;
				site=Iis.CreateSite(ref id,siteElement.GetAttribute("IP"),siteElement.GetAttribute("Port"),siteElement.GetAttribute("Host"),siteElement.GetAttribute("Name"),siteElement.GetAttribute("DefaultDoc"),Path.Combine(element.GetAttribute("TargetDir"),siteElement.GetAttribute("Path")));
				siteElement.SetAttribute("Id",id);

				// Every child of a Site is treated as a Dir; the foreach casts each child to
				// XmlElement, so any comment or text node there would throw.
				foreach(XmlElement dirElement in siteElement.ChildNodes)
					Iis.CreateDir(site,dirElement.GetAttribute("Name"),Path.Combine(element.GetAttribute("TargetDir"),dirElement.GetAttribute("Path")),dirElement.GetAttribute("DefaultDoc"));

				Step();
			}
		}

		public static void DeleteWeb(string guid)
		{
			XmlNodeList nodeList=Doc.SelectNodes("/SimInst/Component[@Guid=\""+guid+"\"]/Sites/Site");
			SetLabel("delete web sites and virtual dirs...");
			SetMax(nodeList.Count);

			string id;
			DirectoryEntry site;
			foreach(XmlElement siteElement in nodeList)
			{
				id=siteElement.GetAttribute("Id");
				site=Iis.GetSite(id);
				if(site!=null)
				{
					foreach(XmlElement dirElement in siteElement.ChildNodes)
						Iis.DeleteDir(site,dirElement.GetAttribute("Name"));

					// A site with Id "1" is kept; only its listed virtual dirs are removed.
					if(id!="1")
						Iis.DeleteSite(site);
				}

				Step();
			}
		}

		/// <summary>
		/// New sites are created as in CreateWeb but under the record's TargetDir and then
		/// recorded; for known sites only Dir children with unrecorded Guids are added.
		/// </summary>
		public static void UpdateWeb(string guid)
		{
			XmlNodeList nodeList=Doc.SelectNodes("/SimInst/Component[@Guid=\""+guid+"\"]/Sites/Site");
			SetLabel("create web sites and virtual dirs...");
			SetMax(nodeList.Count);

			string id;
			XmlElement element;
			XmlElement oldSiteElement;
			DirectoryEntry site;
			XmlElement oldDirElement;
			foreach(XmlElement siteElement in nodeList)
			{
				id=siteElement.GetAttribute("Id");
				element=OldDoc.SelectSingleNode("/SimInst/Component[@Guid=\""+guid+"\"]") as XmlElement;
				oldSiteElement=OldDoc.SelectSingleNode("/SimInst/Component/Sites/Site[@Guid=\""+siteElement.GetAttribute("Guid")+"\"]") as XmlElement;

				if(oldSiteElement==null)
				{
					site=Iis.CreateSite(ref id,siteElement.GetAttribute("IP"),siteElement.GetAttribute("Port"),siteElement.GetAttribute("Host"),siteElement.GetAttribute("Name"),siteElement.GetAttribute("DefaultDoc"),Path.Combine(element.GetAttribute("TargetDir"),siteElement.GetAttribute("Path")));
					// The Id is written before ImportNode copies the element, so the record saves
					// the Id actually assigned.
					siteElement.SetAttribute("Id",id);

					foreach(XmlElement dirElement in siteElement.ChildNodes)
						Iis.CreateDir(site,dirElement.GetAttribute("Name"),Path.Combine(element.GetAttribute("TargetDir"),dirElement.GetAttribute("Path")),dirElement.GetAttribute("DefaultDoc"));

					XmlElement sitesElement=OldDoc.SelectSingleNode("/SimInst/Component[@Guid=\""+guid+"\"]/Sites") as XmlElement;

					if(sitesElement==null)
					{
						sitesElement=OldDoc.CreateElement("Sites");
						element.AppendChild(sitesElement);
					}

					sitesElement.AppendChild(OldDoc.ImportNode(siteElement,true));
				}
				else
				{
					foreach(XmlElement dirElement in siteElement.ChildNodes)
					{
						oldDirElement=OldDoc.SelectSingleNode("/SimInst/Component/Sites/Site/Dir[@Guid=\""+dirElement.GetAttribute("Guid")+"\"]") as XmlElement;

						if(oldDirElement==null)
						{
							// The site is found by the Id stored in the record, which may differ
							// from the new manifest's Id once CreateSite assigned one.
							site=Iis.GetSite(oldSiteElement.GetAttribute("Id"));
							Iis.CreateDir(site,dirElement.GetAttribute("Name"),Path.Combine(element.GetAttribute("TargetDir"),dirElement.GetAttribute("Path")),dirElement.GetAttribute("DefaultDoc"));

							oldSiteElement.AppendChild(OldDoc.ImportNode(dirElement,true));
						}
					}
				}
				Step();
			}
		}

		/// <summary>
		/// The script text is the element's InnerText; IntegratedSecurity must parse as true or
		/// false.
		/// </summary>
		public static void ExecSql(string guid)
		{
			XmlNodeList nodeList=Doc.SelectNodes("/SimInst/Component[@Guid=\""+guid+"\"]/Sqls/Sql");
			SetLabel("execute sql scripts...");
			SetMax(nodeList.Count);

			foreach(XmlElement sqlElement in nodeList)
			{
				DB.ExecSql(sqlElement.GetAttribute("DbType"),sqlElement.GetAttribute("Server"),sqlElement.GetAttribute("Database"),bool.Parse(sqlElement.GetAttribute("IntegratedSecurity")),sqlElement.GetAttribute("UserId"),sqlElement.GetAttribute("Password"),sqlElement.InnerText);

				Step();
			}
		}

		/// <summary>
		/// Scripts whose Guid is already recorded are not rerun, so an update executes only newly
		/// added scripts.
		/// </summary>
		public static void UpdateSql(string guid)
		{
			XmlNodeList nodeList=Doc.SelectNodes("/SimInst/Component[@Guid=\""+guid+"\"]/Sqls/Sql");
			SetLabel("execute sql scripts...");
			SetMax(nodeList.Count);

			XmlElement element;
			XmlElement oldSqlElement;
			foreach(XmlElement sqlElement in nodeList)
			{
				element=OldDoc.SelectSingleNode("/SimInst/Component[@Guid=\""+guid+"\"]") as XmlElement;
				oldSqlElement=OldDoc.SelectSingleNode("/SimInst/Component/Sqls/Sql[@Guid=\""+sqlElement.GetAttribute("Guid")+"\"]") as XmlElement;

				if(oldSqlElement==null)
				{
					DB.ExecSql(sqlElement.GetAttribute("DbType"),sqlElement.GetAttribute("Server"),sqlElement.GetAttribute("Database"),bool.Parse(sqlElement.GetAttribute("IntegratedSecurity")),sqlElement.GetAttribute("UserId"),sqlElement.GetAttribute("Password"),sqlElement.InnerText);

					XmlElement sqlsElement=OldDoc.SelectSingleNode("/SimInst/Component[@Guid=\""+guid+"\"]/Sqls") as XmlElement;

					if(sqlsElement==null)
					{
						sqlsElement=OldDoc.CreateElement("Sqls");
						element.AppendChild(sqlsElement);
					}

					sqlsElement.AppendChild(OldDoc.ImportNode(sqlElement,true));
				}

				Step();
			}
		}

		/// <summary>
		/// Creates the Add/Remove Programs entry under the HKLM Uninstall key named by the product
		/// Guid; writing HKLM needs administrator rights.
		/// </summary>
		public static void WriteAddRemove()
		{
			SetLabel("register software...");

			RegistryKey regKey=Registry.LocalMachine.CreateSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\"+Guid);
			regKey.SetValue("DisplayName",Name);
			regKey.SetValue("NoModify",1);
			regKey.SetValue("NoRepair",1);
			// Runs the copy in ProdDir with the uninstall argument, which is why SaveSimInst must
			// copy the executable there.
			regKey.SetValue("UninstallString",Path.Combine(ProdDir,"SimInst.exe")+" uninstall");
			regKey.Close();
		}

		public static void DeleteAddRemove()
		{
			SetLabel("unregister software...");

			// DeleteSubKeyTree throws if the key does not exist.
			Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\"+Guid);
		}

		/// <summary>
		/// Overwrites any earlier copy; the executable and the saved manifest stay together in
		/// ProdDir so later uninstall or update runs load the matching record.
		/// </summary>
		public static void SaveSimInst(XmlDocument doc)
		{
			if(!Directory.Exists(ProdDir))
				Directory.CreateDirectory(ProdDir);
			File.Copy(Application.ExecutablePath,Path.Combine(ProdDir,"SimInst.exe"),true);
			doc.Save(Path.Combine(ProdDir,"SimInst.xml"));
		}

		/// <summary>
		/// Invoke blocks until the form's thread has run the call; with no form the label is simply
		/// not shown.
		/// </summary>
		public static void SetLabel(string text)
		{
			if(FormMain.Instance!=null)
			{
				FormMain.Instance.Invoke(new StringDelegate(FormMain.Instance.SetLabel),new object[]{text});
			}
		}

		public static void SetMax(int count)
		{
			if(FormMain.Instance!=null)
			{
				FormMain.Instance.Invoke(new IntDelegate(FormMain.Instance.SetMax),new object[]{count});
			}
		}

		/// <summary>
		/// The file walk runs only when a form exists, so headless runs skip the extra directory
		/// traversal.
		/// </summary>
		public static void SetMax(string path)
		{
			if(FormMain.Instance!=null)
			{
				int count=GetFileCount(path);
				FormMain.Instance.Invoke(new IntDelegate(FormMain.Instance.SetMax),new object[]{count});
			}
		}

		public static void Step()
		{
			if(FormMain.Instance!=null)
				FormMain.Instance.Invoke(new VoidDelegate(FormMain.Instance.Step));
		}

		/// <summary>
		/// Called after the message box closes so the form finishes only once the user has seen the
		/// result.
		/// </summary>
		public static void Finish()
		{
			if(FormMain.Instance!=null)
				FormMain.Instance.Invoke(new VoidDelegate(FormMain.Instance.Finish));
		}
	}
}
