using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using NUnit.Framework;
using RedVsReg;

namespace Tests
{
	/// <summary>
	/// Registration with a Visual Studio .NET made of registry keys and temporary folders.
	/// </summary>
	[TestFixture]
	public class RegistererTests
	{
		const string VsKey = @"Software\Microsoft\VisualStudio\7.0";
		string root, ide, csharp;
		static readonly string bin = Path.GetDirectoryName(typeof(Registerer).Assembly.Location);

		[SetUp]
		public void MakeVisualStudio()
		{
			root = Path.Combine(Path.GetTempPath(), "redtests-vs");
			ide = Path.Combine(root, "IDE");
			csharp = Path.Combine(root, "VC#");
			Directory.CreateDirectory(ide);
			using (RegistryKey vs = Registry.LocalMachine.CreateSubKey(VsKey))
			{
				vs.SetValue("InstallDir", ide + "\\");
				using (RegistryKey product = vs.CreateSubKey(@"Setup\VC#")) product.SetValue("ProductDir", csharp);
			}
			Registry.CurrentUser.CreateSubKey(VsKey).Close();
		}

		[TearDown]
		public void RemoveVisualStudio()
		{
			Registry.LocalMachine.DeleteSubKeyTree(@"Software\Microsoft\VisualStudio", false);
			Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\VisualStudio", false);
			Directory.Delete(root, true);
		}

		string Template(string name) => Path.Combine(csharp, "CSharpProjectItems", "LocalProjectItems", name);

		static RegistryKey DefaultEditor() => Registry.CurrentUser.OpenSubKey(VsKey + @"\Default Editors\red");

		[Test]
		public void RegisterCopiesTemplatesAndFilesThenReachesTheComStep()
		{
			Assert.AreEqual(ide, Registerer.VsInstallDir);
			// A user who has never started the IDE has no key of its own yet.
			Registry.CurrentUser.DeleteSubKeyTree(VsKey);
			// Mono does not implement RegistrationServices.RegisterAssembly.
			Assert.Throws<NotImplementedException>(() => Registerer.Register(true));
			using (RegistryKey editor = DefaultEditor())
			{
				Assert.AreEqual("{8137C9E8-35FE-4AF2-87B0-DE3C45F395FD}", editor.GetValue("Custom"));
				Assert.AreEqual(1, editor.GetValue("Type"));
			}
			Assert.AreEqual(File.ReadAllText(Path.Combine(bin, "VS.NET/VC#/CSharpProjectItems/LocalProjectItems/Regex.red")), File.ReadAllText(Template("Regex.red")));
			StringAssert.Contains("|" + Path.Combine(bin, "Red.exe") + "|", File.ReadAllText(Template("Red.vsdir")));
			foreach (string dll in new[] {"GlueW32.DLL", "GlueWLib.DLL", "RegexDesigner.DLL", "RedVs.DLL"})
				FileAssert.Exists(Path.Combine(ide, dll));
			Assert.IsFalse(Directory.Exists(Path.Combine(root, "VB7")), "a product that is not installed is skipped");
		}

		[Test]
		public void UnregisterRemovesTheEditorKeyAndTemplates()
		{
			Assert.Throws<NotImplementedException>(() => Registerer.Register(true));
			Assert.Throws<NotImplementedException>(() => Registerer.Register(false));
			Assert.IsNull(DefaultEditor());
			FileAssert.DoesNotExist(Template("Red.vsdir"));
			FileAssert.DoesNotExist(Template("Regex.red"));
		}

		[Test]
		public void InstallerRegistersAndReportsWhatFailed()
		{
			ArrayList messages = new ArrayList();
			Modal.Run(() => new Registerer().Install(new Hashtable()), Modal.Answer(DialogResult.OK, messages));
			StringAssert.Contains("NotImplementedException", (string)messages[0]);
			Assert.IsNotNull(DefaultEditor());
		}
	}
}
