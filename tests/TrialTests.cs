using System;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;
using Microsoft.CSharp;
using Microsoft.Win32;
using NUnit.Framework;
using RegexDesigner;

namespace Tests
{
	/// <summary>
	/// The 14-day trial, seen by moving the stored first-use date; each test puts it back.
	/// </summary>
	[TestFixture]
	public class TrialTests
	{
		const string TrialKey = @"Software\GlueWLib\RegexDesigner";
		object saved;
		Pattern pattern;

		[SetUp]
		public void Save()
		{
			Document doc = new Document(true);
			pattern = new Pattern(doc, "Digits");
			pattern.Add(new AnyCharElement());
			pattern.GetRegexString(RegexVersion.Clr1);
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(TrialKey)) saved = key.GetValue("FirstUse");
		}

		[TearDown]
		public void Restore()
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(TrialKey)) key.SetValue("FirstUse", saved);
		}

		static void FirstUsedDaysAgo(double days)
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(TrialKey))
				key.SetValue("FirstUse", DateTime.UtcNow.AddDays(-days).ToString("o", CultureInfo.InvariantCulture));
		}

		[Test]
		public void AfterTheTrialNoRegexIsBuilt()
		{
			FirstUsedDaysAgo(14.01);
			ApplicationException ex = Assert.Throws<ApplicationException>(() => pattern.GetRegexString(RegexVersion.Clr1));
			StringAssert.StartsWith("体験版のご利用期限を過ぎました。", ex.Message);
			Assert.AreEqual(ex.Message, pattern.Preview);
			Assert.Throws<ApplicationException>(() => pattern.Document.Generate(new CSharpCodeProvider(), "Sample"));
		}

		[Test]
		public void AfterTheTrialTheCustomToolReportsIt()
		{
			FirstUsedDaysAgo(15);
			RedVs.CodeGenerator tool = new RedVs.CodeGenerator();
			Assert.Throws<ApplicationException>(() => tool.Generate("Sample.red", RedVsTests.RedFile(), "Sample", new CSharpCodeProvider()));
			StringAssert.Contains("体験版のご利用期限を過ぎました。", (string)tool.Errors[0]);
		}

		[Test]
		public void GenerateMenuTellsTheDaysLeftThenRefuses()
		{
			ArrayList messages = new ArrayList();
			RedApp.MainForm form = null;
			Modal.Run(() => form = new RedApp.MainForm(), Modal.Answer(DialogResult.OK, null));
			MenuItem generate = Modal.Get<MenuItem>(form, "menuItemGenerate");
			Action<Form> cancelFile = f => Modal.Click(Modal.Get<FileDialog>(form, "GenerateFileDialog"), "cancelButton");
			try
			{
				FirstUsedDaysAgo(13.5);
				Modal.Run(() => generate.PerformClick(), Modal.Answer(DialogResult.OK, messages), cancelFile);
				StringAssert.Contains("14 日間だけ", (string)messages[0]);
				StringAssert.Contains("あと 1 日間", (string)messages[0]);
				FirstUsedDaysAgo(1);
				Modal.Run(() => generate.PerformClick(), cancelFile);
				FirstUsedDaysAgo(15);
				Modal.Run(() => generate.PerformClick(), Modal.Answer(DialogResult.OK, messages));
				StringAssert.StartsWith("体験版のご利用期限を過ぎました。", (string)messages[1]);
			}
			finally { form.Dispose(); }
		}
	}
}
