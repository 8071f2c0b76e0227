using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NUnit.Framework;
using RedApp;
using RegexDesigner;

namespace Tests
{
	/// <summary>
	/// The jobs of the main window, run through its menus, lists and dialogs.
	/// </summary>
	[TestFixture]
	public class MainFormTests
	{
		MainForm form;
		ArrayList messages;

		[SetUp]
		public void Start()
		{
			messages = new ArrayList();
			// The runner's own command-line argument stands where a .red file would: it fails to
			// load, the error box shows, and the document is empty.
			Modal.Run(() => form = new MainForm(), Modal.Answer(DialogResult.OK, messages));
			form.Show();
		}

		[TearDown]
		public void Stop()
		{
			form.Dispose();
		}

		ListBox Elements => Modal.Get<ListBox>(form, "elements");
		ListView Tests => Modal.Get<ListView>(form, "tests");
		Document Doc => Modal.Get<Document>(form, "_doc");

		void Menu(string item, params Action<Form>[] answers)
		{
			Modal.Run(() => Modal.Get<MenuItem>(form, item).PerformClick(), answers);
		}

		void DoubleClick(Control control, params Action<Form>[] answers)
		{
			MethodInfo raise = typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance);
			Modal.Run(() => raise.Invoke(control, new object[] {EventArgs.Empty}), answers);
		}

		static Action<Form> NewPattern(string name)
		{
			return dlg =>
			{
				Modal.Get<TextBox>(dlg, "txtName").Text = name;
				Modal.Click(dlg, "bOK");
			};
		}

		static Action<Form> NewElement(string kind)
		{
			return dlg =>
			{
				Modal.Get<RadioButton>(dlg, kind).Checked = true;
				Modal.Click(dlg, "bOK");
			};
		}

		void SelectRow(string text)
		{
			Elements.ClearSelected();
			for (int i = 0; i < Elements.Items.Count; i++)
				if (Elements.Items[i].ToString().Trim() == text) Elements.SetSelected(i, true);
		}

		/// <summary>A document holding pattern Digits with one string element "\d".</summary>
		Pattern AddDigits()
		{
			Menu("menuItemNewPattern", NewPattern("Digits"));
			SelectRow("要素の追加...");
			Menu("menuItemNewElement", NewElement("chkString"));
			((StringElement)Elements.SelectedItem).Text = @"\d";
			return (Pattern)Doc.Children[0];
		}

		[Test]
		public void StartWithUnloadableFileShowsErrorAndEmptyDocument()
		{
			StringAssert.Contains("を開けませんでした", (string)messages[0]);
			Assert.AreEqual("正規表現デザイナ RED", form.Text);
			CollectionAssert.AreEqual(new[] {"ファイル", " パターンの追加..."}, Elements.Items.Cast<object>().Select(o => o.ToString()).ToArray());
		}

		[Test]
		public void AddPatternRefusesInvalidNameThenAddsIt()
		{
			SelectRow("パターンの追加...");
			DoubleClick(Elements, dlg =>
			{
				Modal.Get<TextBox>(dlg, "txtName").Text = "1st";
				Modal.Click(dlg, "bOK");
				Assert.IsTrue(dlg.Visible, "an invalid name keeps the dialog open");
				NewPattern("Digits")(dlg);
			}, Modal.Answer(DialogResult.OK, messages));
			Assert.AreEqual(2, messages.Count);
			Pattern p = (Pattern)Elements.SelectedItem;
			Assert.AreEqual("Digits", p.Name);
			Assert.AreSame(Doc, p.Parent);
		}

		[TestCase("chkString", typeof(StringElement))]
		[TestCase("chkAnyChar", typeof(AnyCharElement))]
		[TestCase("chkAnyOfChar", typeof(AnyOfCharElement))]
		[TestCase("chkOr", typeof(OrElement))]
		[TestCase("chkGroup", typeof(GroupElement))]
		public void AddElementGoesBeforeSelectedRowAndIsSelected(string kind, Type type)
		{
			Pattern p = AddDigits();
			Element first = (Element)p.Children[0];
			Elements.ClearSelected();
			Elements.SelectedItem = first;
			DoubleClick(Elements);
			Menu("menuItemNewElement", NewElement(kind));
			Assert.IsInstanceOf(type, Elements.SelectedItem);
			Assert.AreSame(Elements.SelectedItem, p.Children[0]);
			Assert.AreSame(first, p.Children[1]);
		}
	}
}
