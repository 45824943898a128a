// Stand-in for the IIS metabase that DirectoryEntry reaches through "IIS://localhost/W3SVC/..."
// paths on Windows (Mono's System.DirectoryServices speaks only LDAP). It is compiled into
// SimInst.exe in place of that assembly, with only the members Iis.cs calls. The metabase is one
// XML file, metabase.xml, in the stand-ins' state folder ($SIMINST_STUBS, by default
// /tmp/siminst-stubs): each entry is an element named by its schema class, with a Name attribute
// and its properties as attributes. When the file is absent the metabase starts as a fresh IIS
// does: W3SVC holding site 1, "Default Web Site", with its ROOT.
using System.Collections;
using System.IO;
using System.Xml;

namespace System.DirectoryServices
{
	public class DirectoryEntry : IDisposable
	{
		private const string Prefix = "IIS://localhost/";
		internal string path;
		private PropertyCollection properties = new PropertyCollection();

		public DirectoryEntry(string path)
		{
			this.path = path;
		}

		public DirectoryEntries Children
		{
			get{return new DirectoryEntries(this);}
		}

		public PropertyCollection Properties
		{
			get{return properties;}
		}

		public DirectoryEntry Parent
		{
			get{return new DirectoryEntry(path.Substring(0, path.LastIndexOf('/')));}
		}

		public static bool Exists(string path)
		{
			return Find(Load(), path) != null;
		}

		public void CommitChanges()
		{
			XmlDocument doc = Load();
			XmlElement element = Find(doc, path);
			foreach(DictionaryEntry property in properties.values)
				element.SetAttribute((string)property.Key, Convert.ToString(((PropertyValueCollection)property.Value).Value));
			Save(doc);
		}

		/// <summary>
		/// An entry holds no handle here, as each call opens and closes the metabase file.
		/// </summary>
		public void Dispose()
		{
		}

		/// <summary>
		/// "AppCreate" marks this dir an application when its properties are committed; "Delete"
		/// removes the child of the given class and name at once.
		/// </summary>
		public object Invoke(string methodName, params object[] args)
		{
			if(methodName == "AppCreate")
			{
				Properties["AppRoot"].Value = path;
				Properties["AppIsolated"].Value = (bool)args[0] ? 0 : 1;
			}
			else if(methodName == "Delete")
				Children.Remove(Children.Find((string)args[1], (string)args[0]));
			return null;
		}

		private static string MetabasePath
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("SIMINST_STUBS");
				return System.IO.Path.Combine(dir == null || dir.Length == 0 ? "/tmp/siminst-stubs" : dir, "metabase.xml");
			}
		}

		internal static XmlDocument Load()
		{
			XmlDocument doc = new XmlDocument();
			if(File.Exists(MetabasePath))
				doc.Load(MetabasePath);
			else
				doc.LoadXml("<IIsWebService Name=\"W3SVC\"><IIsWebServer Name=\"1\" ServerComment=\"Default Web Site\" " +
					"ServerBindings=\":80:\"><IIsWebVirtualDir Name=\"ROOT\" AppRoot=\"" + Prefix + "W3SVC/1/ROOT\" /></IIsWebServer></IIsWebService>");
			return doc;
		}

		internal static void Save(XmlDocument doc)
		{
			Directory.CreateDirectory(System.IO.Path.GetDirectoryName(MetabasePath));
			doc.Save(MetabasePath);
		}

		internal static XmlElement Find(XmlDocument doc, string path)
		{
			XmlNode node = doc;
			foreach(string name in path.Substring(Prefix.Length).Split('/'))
			{
				XmlNode parent = node;
				node = null;
				foreach(XmlNode child in parent.ChildNodes)
					if(child is XmlElement && ((XmlElement)child).GetAttribute("Name") == name)
						node = child;
				if(node == null)
					return null;
			}
			return (XmlElement)node;
		}
	}

	public class DirectoryEntries
	{
		private DirectoryEntry parent;

		internal DirectoryEntries(DirectoryEntry parent)
		{
			this.parent = parent;
		}

		/// <summary>
		/// name may hold a slash, as "3/ROOT". A missing entry, or one of another class, gives null.
		/// </summary>
		public DirectoryEntry Find(string name, string schemaClassName)
		{
			string path = parent.path + "/" + name;
			XmlElement element = DirectoryEntry.Find(DirectoryEntry.Load(), path);
			return element != null && element.Name == schemaClassName ? new DirectoryEntry(path) : null;
		}

		public DirectoryEntry Add(string name, string schemaClassName)
		{
			XmlDocument doc = DirectoryEntry.Load();
			XmlElement element = doc.CreateElement(schemaClassName);
			element.SetAttribute("Name", name);
			DirectoryEntry.Find(doc, parent.path).AppendChild(element);
			DirectoryEntry.Save(doc);
			return new DirectoryEntry(parent.path + "/" + name);
		}

		public void Remove(DirectoryEntry entry)
		{
			XmlDocument doc = DirectoryEntry.Load();
			XmlElement element = DirectoryEntry.Find(doc, entry.path);
			element.ParentNode.RemoveChild(element);
			DirectoryEntry.Save(doc);
		}
	}

	public class PropertyCollection
	{
		internal Hashtable values = new Hashtable();

		public PropertyValueCollection this[string propertyName]
		{
			get
			{
				if(!values.ContainsKey(propertyName))
					values[propertyName] = new PropertyValueCollection();
				return (PropertyValueCollection)values[propertyName];
			}
		}
	}

	public class PropertyValueCollection
	{
		public object Value;
	}
}
