// Stand-in for the maker's GlueWLib library, which cannot be had: only the members that
// RegexDesigner and Red.exe call, written from their callers.
using System;
using System.Reflection;
using System.Windows.Forms;

namespace GlueWLib
{
	/// <summary>
	/// The product's main assembly and what is read from it.
	/// </summary>
	public class Application2
	{
		private static Assembly _mainAssembly;

		public static Assembly MainAssembly
		{
			get { return _mainAssembly; }
			set { _mainAssembly = value; }
		}

		public static bool HasMainAssembly
		{
			get { return _mainAssembly != null; }
		}

		public static string ProductVersion
		{
			get { return _mainAssembly.GetName().Version.ToString(); }
		}

		public static string Title
		{
			get
			{
				AssemblyTitleAttribute title = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(_mainAssembly, typeof(AssemblyTitleAttribute));
				return title != null ? title.Title : _mainAssembly.GetName().Name;
			}
		}

		/// <summary>
		/// A modifier key held down asks for the hidden variant of a command.
		/// </summary>
		public static bool IsHiddenKeyPressed
		{
			get { return Control.ModifierKeys != Keys.None; }
		}

		public static void ShowError(IWin32Window owner, string message, Exception ex)
		{
			MessageBox.Show(owner, message + "\r\n\r\n" + ex.Message, Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
	}

	/// <summary>
	/// The window that busy indications belong to.
	/// </summary>
	public class BusyState
	{
		public static IWin32Window DefaultOwner;
	}

	public class OfflineKey
	{
		/// <summary>
		/// Whether the licence dialog also takes a key typed in by hand (offline registration).
		/// </summary>
		public static bool AllowOfflineKey;
	}
}
