// Stand-in for the Windows Script Host shortcut objects (the IWshRuntimeLibrary COM library),
// which Linux lacks. Save writes the shortcut file at the path given to CreateShortcut as plain
// text holding its fields, one "Field=value" line each.
using System.IO;

namespace IWshRuntimeLibrary
{
	public interface IWshShell
	{
		object CreateShortcut(string pathLink);
	}

	public class WshShellClass : IWshShell
	{
		public object CreateShortcut(string pathLink)
		{
			return new IWshShortcut(pathLink);
		}
	}

	public class IWshShortcut
	{
		private string fullName;
		public string TargetPath;
		public string Arguments;
		public string WorkingDirectory;
		public int WindowStyle;
		public string Description;
		public string IconLocation;
		public string Hotkey;

		internal IWshShortcut(string fullName)
		{
			this.fullName = fullName;
		}

		public void Save()
		{
			File.WriteAllLines(fullName, new string[] {
				"TargetPath=" + TargetPath,
				"Arguments=" + Arguments,
				"WorkingDirectory=" + WorkingDirectory,
				"WindowStyle=" + WindowStyle,
				"Description=" + Description,
				"IconLocation=" + IconLocation,
				"Hotkey=" + Hotkey });
		}
	}
}
