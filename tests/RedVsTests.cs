using System;
using System.CodeDom.Compiler;
using CodeGenerator = RedVs.CodeGenerator;
using System.IO;
using System.Text;
using Microsoft.CSharp;
using Microsoft.VisualBasic;
using Microsoft.Win32;
using NUnit.Framework;
using RedVs;
using RegexDesigner;

namespace Tests
{
	/// <summary>
	/// The custom tool, called as Visual Studio calls it.
	/// </summary>
	[TestFixture]
	public class RedVsTests
	{
		CodeGenerator tool;

		[SetUp]
		public void NewTool()
		{
			tool = new CodeGenerator();
		}

		/// <summary>The content of a .red file with two patterns.</summary>
		internal static string RedFile()
		{
			Document doc = new Document(true);
			Pattern first = new Pattern(doc, "First");
			first.RegexOptions = System.Text.RegularExpressions.RegexOptions.IgnoreCase;
			first.Summary = "最初のパターン";
			((StringElement)Add(first, new StringElement())).Text = "a";
			Pattern second = new Pattern(doc, "Second");
			Add(second, new AnyCharElement());
			string path = Path.GetTempFileName();
			doc.Save(path);
			string content = File.ReadAllText(path, Encoding.UTF8);
			File.Delete(path);
			return content;
		}

		static Element Add(Pattern p, Element e)
		{
			p.Add(e);
			return e;
		}

		string Generate(string content, CodeDomProvider language)
		{
			return Encoding.UTF8.GetString(tool.Generate("Sample.red", content, "Host.Items", language));
		}

		[Test]
		public void GeneratesOneClassPerPatternInTheHostsNamespace()
		{
			string cs = Generate(RedFile(), new CSharpCodeProvider());
			StringAssert.Contains("namespace Host.Items", cs);
			StringAssert.Contains("public class First : System.Text.RegularExpressions.Regex", cs);
			StringAssert.Contains("base(\"a\", System.Text.RegularExpressions.RegexOptions.IgnoreCase)", cs);
			StringAssert.Contains("/// 最初のパターン", cs);
			StringAssert.Contains("public class Second", cs);
			string vb = Generate(RedFile(), new VBCodeProvider());
			StringAssert.Contains("Namespace Host.Items", vb);
			StringAssert.Contains("Public Class Second", vb);
			StringAssert.Contains("'''最初のパターン", vb);
			CollectionAssert.AreEqual(new[] {"System.dll", "System.dll"}, tool.References);
			CollectionAssert.IsEmpty(tool.Errors);
		}

		[Test]
		public void EmptyInputIsReportedAndThrown()
		{
			Assert.Throws<ArgumentException>(() => Generate("", new CSharpCodeProvider()));
			StringAssert.Contains("Input file is empty", (string)tool.Errors[0]);
			CollectionAssert.AreEqual(new[] {"System.dll"}, tool.References);
		}

		[Test]
		public void MalformedInputIsReportedAndThrownOn()
		{
			Exception ex = Assert.Catch(() => Generate("<document><children>", new CSharpCodeProvider()));
			StringAssert.Contains(ex.Message, (string)tool.Errors[0]);
		}

		[Test]
		public void ComRegistrationWritesAndRemovesBothCategories()
		{
			const string generators = @"SOFTWARE\Microsoft\VisualStudio\7.0\Generators\";
			string[] categories = {"{249009fc-f878-4230-be19-2cd73ecf5eba}", "{8d46f1c5-ba8a-4b46-b92d-9fe4890424ef}"};
			try
			{
				CodeGenerator.RegisterClass(typeof(CodeGenerator));
				foreach (string category in categories)
				{
					using (RegistryKey key = Registry.LocalMachine.OpenSubKey(generators + category))
					{
						Assert.AreEqual("RegexDesigner", key.OpenSubKey(".red").GetValue(""));
						RegistryKey tool = key.OpenSubKey("RegexDesigner");
						Assert.AreEqual("Solveto RegexDesigner code generator for RED", tool.GetValue(""));
						Assert.AreEqual("{d2726200-bd59-4d43-8e2d-d1c1b2cae942}", tool.GetValue("CLSID"));
						Assert.AreEqual(1, tool.GetValue("GeneratesDesignTimeSource"));
					}
				}
				CodeGenerator.UnregisterClass(typeof(CodeGenerator));
				CodeGenerator.UnregisterClass(typeof(CodeGenerator));
				foreach (string category in categories)
					CollectionAssert.IsEmpty(Registry.LocalMachine.OpenSubKey(generators + category).GetSubKeyNames());
			}
			finally
			{
				Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\VisualStudio", false);
			}
		}
	}
}
