/*
 * Installs and removes a Visual Studio .NET 7.0 integration for the application, driven either by
 * the setup's installer hooks or by RegisterWithUi. Registering first writes a per-user
 * default-editor entry for the red extension. It then copies template files from the VS.NET folder
 * beside the executable into each matching VS product directory. Finally it copies the DLLs into
 * the VS install directory and loads RedVs.DLL in a separate AppDomain to run RemoteRegisterer.
 * Unregistering reverses this, deleting the DLLs only after that domain is unloaded, and every
 * file error lets the user retry, ignore or abort.
 */
using System;
using Microsoft.Win32;
using System.Reflection;
using System.IO;
using System.Security.Cryptography;
using System.Security;
using System.Security.Policy;
using System.Configuration.Install;
using System.Collections;
using System.Windows.Forms;
using System.ComponentModel;

namespace RedVsReg
{
	/// <summary>
	/// RunInstaller(true) lets installer tooling, such as setup custom actions, find this class and
	/// call Install and Uninstall.
	/// </summary>
	[RunInstaller(true)]
	public class Registerer : System.Configuration.Install.Installer
	{
		private const string VsRegistryName = @"Software\Microsoft\VisualStudio\7.0";
		private const string TemplateSubDir = "VS.NET";

		private System.ComponentModel.Container components = null;

		public Registerer()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}

		/// <summary>
		/// Missing keys, the VS 7.0 key and the subkey, are created only when writable is true;
		/// otherwise null is returned. The parent key is always closed, and the caller owns the
		/// returned key.
		/// </summary>
		private static RegistryKey OpenVsRegistryKey(bool fMachine, string subkeyName, bool writable)
		{
			// fMachine picks HKLM over HKCU: VS install data is read machine-wide, while the
			// editor mapping is written per user.
			RegistryKey machineKey = fMachine ? Registry.LocalMachine : Registry.CurrentUser;
			// CreateSubKey opens an existing key writable or creates it, while the read-only path
			// returns null when VS 7.0 has no key.
			RegistryKey vsKey = writable ? machineKey.CreateSubKey(VsRegistryName) : machineKey.OpenSubKey(VsRegistryName, false);
			if (vsKey == null) return null;
			// With no subkey name the VS key itself is returned unclosed, and the caller must
			// dispose it.
			if (subkeyName == null) return vsKey;

			try
			{
				RegistryKey subkey = vsKey.OpenSubKey(subkeyName, writable);
				if (subkey == null && writable)
				{
					subkey = vsKey.CreateSubKey(subkeyName);
				}
				return subkey;
			}
			finally { vsKey.Close(); }
		}

		public static string VsInstallDir
		{
			get
			{
				// Any exception, such as denied registry access or a non-string InstallDir failing
				// the cast, yields null, so IsVsInstalled then reports false.
				try
				{
					using (RegistryKey vsKey = OpenVsRegistryKey(true, null, false))
					{
						if (vsKey == null) return null;
						string vsDir = (string)vsKey.GetValue("InstallDir");
						if (vsDir == null || vsDir.Length == 0) return null;

						// A single trailing separator is trimmed, e.g. "C:\VS\IDE\" becomes
						// "C:\VS\IDE".
						if (vsDir.EndsWith("\\"))
							vsDir = vsDir.Substring(0, vsDir.Length-1);

						return vsDir;
					}
				}
				catch { return null; }
			}
		}

		public static bool IsVsInstalled
		{
			get { return VsInstallDir != null; }
		}

		public static void RegisterWithUi(IWin32Window owner, bool fRegister)
		{
			// Without VS, unregistering returns silently, and registering only shows an
			// explanatory message.
			if (!IsVsInstalled)
			{
				if (fRegister)
				{
					MessageBox.Show(owner, "Visual Studio.NET が見つからないため、カスタム ツールとしての登録は行うことができません。\r\n\r\nあとで Visual Studio.NET をセットアップした場合には、[ファイル] メニューの\r\n[Visual Studio.NET への登録] を実行してください。", "Visual Studio.NET への登録");
				}
				return;
			}

			Register(fRegister);

			MessageBox.Show(owner,
				fRegister ?
				"Visual Studio.NET のカスタム ツールとして登録しました。\r\n\r\nVisual Studio.NET カスタム ツールとして利用する場合には、\r\nVisual Studio.NET の [新しい項目の追加] で、\r\n[データ] カテゴリの [正規表現] を選択してください。" :
				"Visual Studio.NET のカスタム ツールから登録解除しました",
				"Visual Studio.NET への登録"
			);
		}

		public static void Register(bool fRegister)
		{
			// The editor entry is written before the VS directory check, so a direct call without
			// VS still creates it and then throws.
			RegisterDefaultEditor(fRegister);

			Assembly self = Assembly.GetExecutingAssembly();
			string bindir = System.IO.Path.GetDirectoryName(self.Location);
			string vsdir = VsInstallDir;

			if (vsdir == null) throw new ArgumentNullException("VsDir", "Visutal Studio.NET が見つかりません");
			CopyFiles(bindir, fRegister);
			Register(vsdir, bindir, fRegister);
		}

		private static void RegisterDefaultEditor(bool fRegister)
		{
			// Opened writable, so the HKCU VS 7.0 and Default Editors keys are created when
			// missing.
			using (RegistryKey defEditKey = OpenVsRegistryKey(false, "Default Editors", true))
			{
				if (fRegister)
				{
					using (RegistryKey subkey = defEditKey.CreateSubKey("red"))
					{
						subkey.SetValue("Custom", "{8137C9E8-35FE-4AF2-87B0-DE3C45F395FD}");
						subkey.SetValue("Type", 1);
					}
				}
				else
				{
					// The false argument makes a missing red key a no-op instead of an error.
					defEditKey.DeleteSubKey("red", false);
				}
			}
		}

		private static void CopyFiles(string bindir, bool fCopy)
		{
			// Each subfolder name under VS.NET is looked up as a product key under the HKLM Setup
			// key. Products with no key or an empty ProductDir are skipped.
			using (RegistryKey productsKey = OpenVsRegistryKey(true, "Setup", false))
			{
				DirectoryInfo sourceRootDir = new DirectoryInfo(Path.Combine(bindir, TemplateSubDir));

				foreach (DirectoryInfo productDir in sourceRootDir.GetDirectories())
				{
					using (RegistryKey productKey = productsKey.OpenSubKey(productDir.Name))
					{
						if (productKey == null) continue;
						string productPath = (string)productKey.GetValue("ProductDir");
						if (productPath == null || productPath.Length == 0) continue;

						CopyFiles(new DirectoryInfo(productPath), productDir, fCopy);
					}
				}
			}
		}

		private static void CopyFiles(DirectoryInfo target, DirectoryInfo source, bool fCopy)
		{
			foreach (FileInfo sourceFile in source.GetFiles())
			{
				CopyFile(target, sourceFile, fCopy);
			}

			foreach (DirectoryInfo sourceSub in source.GetDirectories())
			{
				DirectoryInfo targetSub = new DirectoryInfo(Path.Combine(target.FullName, sourceSub.Name));
				// Target folders are created only when copying. Missing ones are skipped on
				// removal, and folders themselves are never deleted.
				if (!targetSub.Exists)
				{
					if (!fCopy) continue;
					targetSub.Create();
				}
				CopyFiles(targetSub, sourceSub, fCopy);
			}
		}

		private static void CopyFile(DirectoryInfo targetDir, FileInfo source, bool fCopy)
		{
			FileInfo target = new FileInfo(Path.Combine(targetDir.FullName, source.Name));
			// A missing target needs no deletion, and an existing read-only one has the flag
			// cleared so the overwrite or delete can succeed.
			if (!target.Exists)
			{
				if (!fCopy) return;
			}
			else
			{
				if ((target.Attributes & FileAttributes.ReadOnly) != 0)
				{
					target.Attributes &= ~FileAttributes.ReadOnly;
				}
			}

			if (fCopy)
			{
				bool done = false;
				while (!done)
				{
					try
					{
						// .vsdir files are rewritten with every "[App.exe]" replaced by the full
						// path of Red.exe in the bin directory, using the system default encoding
						// both ways.
						if (source.Extension.ToLower() == ".vsdir")
						{	// substitute [App.exe]
							Assembly self = Assembly.GetExecutingAssembly();
							string bindir = System.IO.Path.GetDirectoryName(self.Location);
							using (StreamReader vsdirReader = new StreamReader(source.FullName, System.Text.Encoding.Default))
							using (StreamWriter vsdirWriter = new StreamWriter(target.FullName, false, System.Text.Encoding.Default))
							{
								string sourceText = vsdirReader.ReadToEnd();
								sourceText = sourceText.Replace("[App.exe]", Path.Combine(bindir, "Red.exe"));
								vsdirWriter.Write(sourceText);
							}
						}
						else
						{	// simple copy
							source.CopyTo(target.FullName, true);
						}
						done = true;
					}
					catch (Exception err)
					{
						// The loop repeats only while the user picks Retry. Ignore leaves the file
						// as is, and Abort rethrows out of the whole registration.
						done = !FileError("コピー", target, err);
					}
				}
			}
			else
			{
				bool done = false;
				while (!done)
				{
					try
					{
						target.Delete();
						done = true;
					}
					catch (Exception err)
					{
						done = !FileError("削除", target, err);
					}
				}
			}
		}

		/// <returns>再試行するかどうか</returns>
		private static bool FileError(string op, FileInfo file, Exception err)
		{
			// Retry is the default button. Abort rethrows the original exception, and any other
			// result counts as Ignore.
			switch (MessageBox.Show(
				string.Format("ファイル {1} の{0}中にエラーが発生しました。\r\n\r\nVisual Studio.NET を実行中であれば、終了してから\r\n再試行してみてください。\r\n\r\n詳細: {2}", op, file.Name, err.Message),
				op,
				MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Error, MessageBoxDefaultButton.Button2
			))
			{
				case DialogResult.Retry:
					return true;
				case DialogResult.Abort:
					throw err;
				case DialogResult.Ignore:
				default:
					return false;
			}
		}

		private static void Register(string vsdir, string bindir, bool fRegister)
		{
			// The DLLs must be in the VS directory before the domain loads RedVs.DLL from there.
			if (fRegister) CopyDlls(vsdir, bindir, fRegister);

			string regasmppath = System.IO.Path.Combine(vsdir, "RedVs.DLL");
			AppDomainSetup setup = new AppDomainSetup();
			setup.ApplicationName = "RedVs";
			setup.ApplicationBase = vsdir;

			// ApplicationBase is the VS directory, so RedVs.DLL resolves its dependencies there,
			// and unloading the domain later releases the loaded DLLs so they can be deleted.
			AppDomain regdomain = AppDomain.CreateDomain("RedVs", null, setup);

			try
			{
				// The work is done by constructing RemoteRegisterer with fRegister as its only
				// constructor argument. Exceptions thrown by that constructor arrive wrapped in
				// TargetInvocationException and are unwrapped below.
				regdomain.CreateInstanceFrom(regasmppath, "RedVs.RemoteRegisterer", false, 0, null, new object[]{fRegister}, null, null, null);
			}
			catch (FileNotFoundException err)
			{
				// アンインストール時は DLL が見つからなくても無視する
				if (fRegister) throw err;
			}
			catch (TargetInvocationException err)
			{
				throw err.InnerException;
			}
			catch (Exception err)
			{
				MessageBox.Show(err.ToString(), "DEBUG");
				throw err;

			}
			finally
			{
				// Unload runs even after a failure, before any DLLs are deleted.
				AppDomain.Unload(regdomain);
			}

			if (!fRegister) CopyDlls(vsdir, bindir, fRegister);
		}

		private static void CopyDlls(string vsdir, string bindir, bool fRegister)
		{
			DirectoryInfo vsdirinfo = new DirectoryInfo(vsdir);

			// This fixed list is copied from the bin directory into the VS directory or deleted
			// from it, through the same retry prompt.
			string[] dllnames = {
				"GlueW32.DLL",
				"GlueWLib.DLL",
				"RegexDesigner.DLL",
				"RedVs.DLL"
			};

			foreach (string dllname in dllnames)
			{
				FileInfo sourcefile = new FileInfo(Path.Combine(bindir, dllname));
				CopyFile(vsdirinfo, sourcefile, fRegister);
			}
		}

		/// <summary>
		/// インストール時に呼ばれる
		/// </summary>
		public override void Install(System.Collections.IDictionary stateSaver)
		{
			// Registration failures do not fail setup. The message tells the user to register
			// later from the File menu instead.
			base.Install(stateSaver);

			try
			{
				RegisterWithUi(null, true);
			}
			catch (Exception err)
			{
				MessageBox.Show(string.Format("Visual Stuio.NET のカスタム ツール登録時にエラーが発生しました。\r\n\r\nお手数で恐れ入りますが、セットアップ終了後に [ファイル] メニューの\r\n[Visual Studio.NET への登録] コマンドで登録してください。\r\n\r\n詳細 : {0}", err.ToString()));
			}
		}

		/// <summary>
		/// アンインストール時に呼ばれる
		/// </summary>
		public override void Uninstall(System.Collections.IDictionary savedState)
		{
			// Unregistration runs before base.Uninstall, and its errors are only shown, so
			// uninstall continues.
			try
			{
				RegisterWithUi(null, false);
			}
			catch (Exception err)
			{
				MessageBox.Show(string.Format("Visual Stuio.NET のカスタム ツールから削除する時にエラーが発生しました。\r\n\r\nこのまま削除を続行します。\r\n\r\n詳細 : {0}", err.ToString()));
			}

			base.Uninstall(savedState);
		}
	}
}
