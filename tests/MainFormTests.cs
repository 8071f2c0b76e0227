/*
 * Drives the main window as a user would: Start builds a fresh MainForm, and each test works its
 * menus, element list, test-case list and property grid, then checks the document, the lists and
 * any files written. Menu, DoubleClick and Raise call the form's handlers by name through
 * reflection. NewPattern, NewElement, EditTest and ChooseFile build answers that fill in a dialog
 * and press a button, and Modal.Run takes them together with the action that opens the dialogs.
 * Message boxes are answered with Modal.Answer, which also takes the shared messages list;
 * messages[0] holds the load error from Start, so a test's own first message box is at index 1.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Design;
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
		/// <summary>
		/// Created anew in Start and disposed in Stop, so each test begins from an empty document.
		/// </summary>
		MainForm form;
		/// <summary>
		/// The same list is passed to every Modal.Answer in a test, and the tests read it by index.
		/// </summary>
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
			// Disposing a form that a confirmed Exit has already disposed does nothing.
			form.Dispose();
		}

		/// <summary>
		/// The members are looked up by name at run time, so renaming a field in MainForm breaks
		/// these tests when they run, not when they compile.
		/// </summary>
		ListBox Elements => Modal.Get<ListBox>(form, "elements");
		ListView Tests => Modal.Get<ListView>(form, "tests");
		/// <summary>
		/// _doc is read on each use, so after New or Open this gives the current document rather
		/// than one captured earlier.
		/// </summary>
		Document Doc => Modal.Get<Document>(form, "_doc");

		/// <summary>
		/// The menu item is found by its field name; the answers handle the dialogs that the click
		/// opens, in the order they appear.
		/// </summary>
		void Menu(string item, params Action<Form>[] answers)
		{
			Modal.Run(() => Modal.Get<MenuItem>(form, item).PerformClick(), answers);
		}

		void DoubleClick(Control control, params Action<Form>[] answers)
		{
			// The double click is raised through OnDoubleClick instead of mouse input, so the
			// control's DoubleClick handlers run as they would for a real double click.
			Modal.Run(() => Raise(control, "OnDoubleClick"), answers);
		}

		/// <summary>Raises an event through its protected On... method, as the control itself does.</summary>
		static void Raise(object target, string method)
		{
			// The lookup asks for the overload that takes one EventArgs; if there is none,
			// GetMethod returns null and the Invoke throws NullReferenceException.
			target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] {typeof(EventArgs)}, null).Invoke(target, new object[] {EventArgs.Empty});
		}

		static Action<Form> NewPattern(string name)
		{
			// Types the name and presses OK; NewPatternForm's Closing check decides whether the
			// dialog actually closes.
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
				// Checking one radio button unchecks the others in its container, so the form
				// creates the kind given by this field name.
				Modal.Get<RadioButton>(dlg, kind).Checked = true;
				Modal.Click(dlg, "bOK");
			};
		}

		/// <summary>
		/// Rows are compared after Trim because row texts carry leading spaces, as in "
		/// パターンの追加...". Every row with that text is selected, so several add rows can end up
		/// selected.
		/// </summary>
		void SelectRow(string text)
		{
			// Clearing first keeps selections from earlier steps out of this multi-select list.
			Elements.ClearSelected();
			for (int i = 0; i < Elements.Items.Count; i++)
				if (Elements.Items[i].ToString().Trim() == text) Elements.SetSelected(i, true);
		}

		Action<Form> ChooseFile(string dialog, string path)
		{
			return f =>
			{
				// The dialog comes from the form's own field, not from the answer's argument, and
				// its name box and button are also found by control name.
				FileDialog dlg = Modal.Get<FileDialog>(form, dialog);
				Modal.Get<ComboBox>(dlg, "fileNameComboBox").Text = path;
				Modal.Click(dlg, "openSaveButton");
			};
		}

		/// <summary>Raises the Edit menu's Popup, which sets which of its items are enabled.</summary>
		void EditPopup()
		{
			// menuItem2 is the Edit menu. A check of Enabled has to follow its own EditPopup, or
			// it reads what an earlier popup set.
			Raise(Modal.Get<MenuItem>(form, "menuItem2"), "OnPopup");
		}

		bool Enabled(string item) => Modal.Get<MenuItem>(form, item).Enabled;

		/// <summary>
		/// Files go to the temp folder with a "redtests-" prefix; for example, roundtrip.red gives
		/// the title "redtests-roundtrip - 正規表現デザイナ RED".
		/// </summary>
		static string TempPath(string name) => Path.Combine(Path.GetTempPath(), "redtests-" + name);

		static Action<Form> EditTest(string text, string button)
		{
			return dlg =>
			{
				Modal.Get<TextBox>(dlg, "txtText").Text = text;
				// With a button such as bExpected, that button is pressed before OK; with null,
				// the text is only typed and accepted.
				if (button != null) Modal.Click(dlg, button);
				Modal.Click(dlg, "bOK");
			};
		}

		void OpenTestRow(int row, params Action<Form>[] answers)
		{
			// Exactly one row is selected before the double click opens it. The last row, at
			// Tests.Items.Count - 1, is the row that adds a new test case.
			foreach (ListViewItem item in Tests.Items) item.Selected = item.Index == row;
			DoubleClick(Tests, answers);
		}

		/// <summary>
		/// Opens the property's editor from the grid as the grid does, and sets what it returns.
		/// </summary>
		object EditInGrid(string property, params Action<Form>[] answers)
		{
			GridItem item = GridItem(property);
			UITypeEditor editor = (UITypeEditor)item.PropertyDescriptor.GetEditor(typeof(UITypeEditor));
			object value = null;
			// The grid item serves both as the editor's context and as its service provider, as
			// the grid passes them. If the editor throws, the exception reaches the caller and
			// nothing is set.
			Modal.Run(() => value = editor.EditValue((ITypeDescriptorContext)item, (IServiceProvider)item, item.Value), answers);
			// The result is written back even after Cancel. The Repeat test shows "{2,5}?"
			// unchanged afterwards, so a cancelled editor hands back the old value.
			SetInGrid(item, value);
			return value;
		}

		void SetInGrid(string property, object value)
		{
			SetInGrid(GridItem(property), value);
		}

		static void SetInGrid(GridItem item, object value)
		{
			// Setting through the descriptor on the context's Instance runs the property's own
			// setter, so a refused value throws into the test, which Assert.Catch relies on.
			item.PropertyDescriptor.SetValue(((ITypeDescriptorContext)item).Instance, value);
		}

		GridItem GridItem(string property)
		{
			// The selected row may sit at any depth, so the search climbs to the root first.
			GridItem root = Modal.Get<PropertyGrid>(form, "propertyGrid").SelectedGridItem;
			while (root.Parent != null) root = root.Parent;
			return FindItem(root, property);
		}

		/// <summary>
		/// A depth-first search by label, in grid order; the first match wins, and null means there
		/// is no such row.
		/// </summary>
		static GridItem FindItem(GridItem parent, string label)
		{
			foreach (GridItem item in parent.GridItems)
			{
				if (item.Label == label) return item;
				GridItem found = FindItem(item, label);
				if (found != null) return found;
			}
			return null;
		}

		/// <summary>A document holding pattern Digits with one string element "\d".</summary>
		Pattern AddDigits()
		{
			Menu("menuItemNewPattern", NewPattern("Digits"));
			SelectRow("要素の追加...");
			// Because the add row under Digits is selected, the new element goes into Digits and
			// becomes the selected row, which the cast on the next line relies on.
			Menu("menuItemNewElement", NewElement("chkString"));
			((StringElement)Elements.SelectedItem).Text = @"\d";
			// Children[0] is the single pattern just added to the empty document.
			return (Pattern)Doc.Children[0];
		}

		[Test]
		public void StartWithUnloadableFileShowsErrorAndEmptyDocument()
		{
			StringAssert.Contains("を開けませんでした", (string)messages[0]);
			Assert.AreEqual("正規表現デザイナ RED", form.Text);
			// An empty document lists only the file row and its indented add-pattern row.
			CollectionAssert.AreEqual(new[] {"ファイル", " パターンの追加..."}, Elements.Items.Cast<object>().Select(o => o.ToString()).ToArray());
		}

		[Test]
		public void AddPatternRefusesInvalidNameThenAddsIt()
		{
			SelectRow("パターンの追加...");
			DoubleClick(Elements, dlg =>
			{
				// "1st" starts with a digit, so it is not a valid identifier and OK must leave the
				// dialog open.
				Modal.Get<TextBox>(dlg, "txtName").Text = "1st";
				Modal.Click(dlg, "bOK");
				Assert.IsTrue(dlg.Visible, "an invalid name keeps the dialog open");
				NewPattern("Digits")(dlg);
			}, Modal.Answer(DialogResult.OK, messages));
			// The two messages are the load error and the invalid-name warning.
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
			// With an element selected rather than an add row, the new element goes in front of
			// it: it becomes Children[0], and the old first element moves to Children[1].
			Menu("menuItemNewElement", NewElement(kind));
			Assert.IsInstanceOf(type, Elements.SelectedItem);
			Assert.AreSame(Elements.SelectedItem, p.Children[0]);
			Assert.AreSame(first, p.Children[1]);
		}

		[Test]
		public void TestCaseRunsAndItsIconFollowsTheExpectedResult()
		{
			Pattern p = AddDigits();
			// add is the index of the trailing add row; with no test cases yet, it is 0.
			int add = Tests.Items.Count - 1;
			OpenTestRow(add, dlg => Modal.Click(dlg, "bCancel"));
			// A new test case left with Cancel is removed again, so only the add row remains.
			Assert.AreEqual(1, Tests.Items.Count, "a cancelled new test case is removed");
			OpenTestRow(add, dlg =>
			{
				TextBox text = Modal.Get<TextBox>(dlg, "txtText");
				// Against \d, "a1b22" gives three matches: "1" at position 1, "2" at 3 and "2" at
				// 4, hence three top-level nodes.
				text.Text = "a1b22";
				Modal.Click(dlg, "bRun");
				TreeView tree = Modal.Get<TreeView>(dlg, "tree");
				Assert.AreEqual(3, tree.Nodes.Count);
				Assert.AreEqual("一致", tree.Nodes[1].Text);
				// Setting SelectedNode raises AfterSelect, so OnSelectNode selects position 3,
				// length 1, in the text box.
				tree.SelectedNode = tree.Nodes[1].Nodes[0];
				Assert.AreEqual("グループ 0: \"2\" (位置 3 長さ 1)", tree.SelectedNode.Text);
				Assert.AreEqual(3, text.SelectionStart);
				Assert.AreEqual(1, text.SelectionLength);
				Modal.Click(dlg, "bOK");
			});
			// The icons are 0 for no expected result, 1 for failed and 2 for passed.
			Assert.AreEqual(0, Tests.Items[0].ImageIndex, "no expected result");
			// The new test now sits at row 0, so the add row has moved to add + 1; opening it
			// creates another test case, which Cancel discards.
			OpenTestRow(add + 1, dlg =>
			{
				Modal.Click(dlg, "bRun");
				Assert.AreEqual("期待される結果が設定されていません。", Modal.Get<Label>(dlg, "lResult").Text, "an empty text is tested as empty");
				Modal.Click(dlg, "bCancel");
			});
			OpenTestRow(0, dlg =>
			{
				// bExpected runs the test and stores its result as the expected one, so the label
				// reports a match.
				Modal.Click(dlg, "bExpected");
				StringAssert.Contains("一致しました", Modal.Get<Label>(dlg, "lResult").Text);
				Modal.Click(dlg, "bOK");
			});
			Assert.AreEqual(2, Tests.Items[0].ImageIndex, "passed");
			// Any change reruns the list. RightToLeft returns the matches from right to left, so
			// the stored order no longer matches and the icon turns to failed.
			p.Options = "RightToLeft";
			Assert.AreEqual(1, Tests.Items[0].ImageIndex, "the list runs again after a change");
			p.Options = "None";
			Assert.AreEqual(2, Tests.Items[0].ImageIndex);
			// "a1" gives one match instead of three, so the stored result fails, and the row's
			// caption follows the new text.
			OpenTestRow(0, EditTest("a1", null));
			Assert.AreEqual(1, Tests.Items[0].ImageIndex, "failed");
			Assert.AreEqual("a1", Tests.Items[0].Text);
		}

		[Test]
		public void CopyRegexShowsAndCopiesThePatternsRegex()
		{
			AddDigits();
			Menu("menuItemCopyRegex", dlg =>
			{
				Assert.AreEqual(@"\d", Modal.Get<TextBox>(dlg, "txtRegex").Text);
				Modal.Click(dlg, "bOK");
			});
			// OK is the copy button, so the clipboard must hold the very string that the box
			// showed.
			Assert.AreEqual(@"\d", Clipboard.GetText());
		}

		[Test]
		public void SaveAndOpenRoundTripTheDocument()
		{
			Pattern p = AddDigits();
			SelectRow("要素の追加...");
			Menu("menuItemNewElement", NewElement("chkAnyChar"));
			((AnyCharElement)p.Children[1]).Repeat = "+";
			p.Options = "IgnoreCase, Multiline";
			p.Summary = "数字";
			Doc.Namespace = "Sample";
			// The expected result for "x12" is stored as well, so reopening the file must bring
			// back a passed icon.
			OpenTestRow(0, EditTest("x12", "bExpected"));
			string path = TempPath("roundtrip.red");
			File.Delete(path);
			Menu("menuItemFileSave", ChooseFile("saveFileDialog", path));
			Assert.AreEqual("redtests-roundtrip - 正規表現デザイナ RED", form.Text);
			// New asks nothing here because the document has just been saved.
			Menu("menuItemFileNew");
			Menu("menuItemFileOpen", ChooseFile("openFileDialog", path));
			Pattern q = (Pattern)Doc.Children[0];
			// A different Pattern instance shows that the content was read back from the file.
			Assert.AreNotSame(p, q);
			Assert.AreEqual("Sample", Doc.Namespace);
			Assert.AreEqual("IgnoreCase, Multiline", q.Options);
			Assert.AreEqual("数字", q.Summary);
			Assert.AreEqual(@"\d.+", q.GetRegexString(RegexVersion.Clr1));
			// Selecting the pattern row again brings its test cases into the test list before the
			// icon is read.
			SelectRow("パターン : Digits");
			Assert.AreEqual(2, Tests.Items[0].ImageIndex, "the expected result came back");
			File.Delete(path);
		}

		[Test]
		public void UnsavedChangesAskBeforeNewOpenAndClose()
		{
			AddDigits();
			// Cancel on the unsaved-changes prompt keeps everything; the prompt calls the untitled
			// document "名前なし".
			Menu("menuItemFileNew", Modal.Answer(DialogResult.Cancel, messages));
			StringAssert.Contains("名前なし は変更されています", (string)messages[1]);
			// Doc.Children.Count - 1 counts the patterns, since a new document has Count 1, as
			// checked further down.
			Assert.AreEqual(1, Doc.Children.Count - 1, "Cancel keeps the document");
			Menu("menuItemFileOpen", Modal.Answer(DialogResult.Cancel, messages));
			Assert.AreEqual(1, Doc.Children.Count - 1);
			Menu("menuItemFileExit", Modal.Answer(DialogResult.Cancel, messages));
			Assert.IsFalse(form.IsDisposed, "Cancel keeps the window");
			// Yes asks to save, and the untitled document needs a Save As dialog; cancelling that
			// dialog stops the exit as well.
			Menu("menuItemFileExit", Modal.Answer(DialogResult.Yes, messages), f => Modal.Click(Modal.Get<FileDialog>(form, "saveFileDialog"), "cancelButton"));
			Assert.IsFalse(form.IsDisposed, "a cancelled Save As keeps the window");
			string path = TempPath("prompt.red");
			File.Delete(path);
			// Yes plus a chosen path saves the file, and then New goes ahead and empties the
			// document.
			Menu("menuItemFileNew", Modal.Answer(DialogResult.Yes, messages), ChooseFile("saveFileDialog", path));
			Assert.IsTrue(File.Exists(path), "Yes saves");
			Assert.AreEqual(0, Doc.Children.Count - 1);
			AddDigits();
			// No drops the changes without saving.
			Menu("menuItemFileNew", Modal.Answer(DialogResult.No, messages));
			Assert.AreEqual(0, Doc.Children.Count - 1, "No drops the changes");
			AddDigits();
			// No on Exit closes and disposes the form; Stop's later Dispose then has nothing left
			// to do.
			Menu("menuItemFileExit", Modal.Answer(DialogResult.No, messages));
			Assert.IsTrue(form.IsDisposed, "No closes the window");
			File.Delete(path);
		}

		[Test]
		public void GroupAndUngroupSelectedElements()
		{
			Pattern p = AddDigits();
			SelectRow("要素の追加...");
			Menu("menuItemNewElement", NewElement("chkAnyChar"));
			SelectRow("要素の追加...");
			// Only the add row is selected, so Make Group stays disabled.
			EditPopup();
			Assert.IsFalse(Enabled("menuItemMakeGroup"));
			Elements.SetSelected(Elements.Items.IndexOf(p.Children[0]), true);
			Elements.SetSelected(Elements.Items.IndexOf(p.Children[1]), true);
			EditPopup();
			Assert.IsTrue(Enabled("menuItemMakeGroup"));
			Assert.IsFalse(Enabled("menuItemUngroup"));
			Menu("menuItemMakeGroup");
			// The group wraps "\d" and "." in a single capturing group.
			Assert.AreEqual(@"(\d.)", p.GetRegexString(RegexVersion.Clr1));
			Elements.ClearSelected();
			Elements.SelectedItem = p.Children[0];
			EditPopup();
			Assert.IsTrue(Enabled("menuItemUngroup"));
			// Ungroup puts the group's children back into the pattern, and its add row goes with
			// it.
			Menu("menuItemUngroup");
			Assert.AreEqual(@"\d.", p.GetRegexString(RegexVersion.Clr1));
			Assert.AreEqual(1, Elements.Items.Cast<object>().Count(o => o.ToString().Trim() == "要素の追加..."), "the group's add row goes with it");
		}

		[Test]
		public void CutCopyPasteAndDeleteElementsAndTestCases()
		{
			Pattern p = AddDigits();
			// ActiveControl decides which list the Edit commands act on: the element list here,
			// the test list further down.
			form.ActiveControl = Elements;
			// The element still selected after AddDigits, "\d", is copied.
			Menu("menuItemCopy");
			SelectRow("要素の追加...");
			Menu("menuItemPaste");
			Assert.AreEqual(@"\d\d", p.GetRegexString(RegexVersion.Clr1));
			Assert.AreNotSame(p.Children[0], p.Children[1], "a pasted element is a copy");
			Elements.ClearSelected();
			Elements.SelectedItem = p.Children[0];
			// Cut removes the first "\d" and leaves it on the clipboard.
			Menu("menuItemCut");
			Assert.AreEqual(@"\d", p.GetRegexString(RegexVersion.Clr1));
			Elements.ClearSelected();
			Elements.SelectedItem = p.Children[0];
			// Delete removes the last element without touching the clipboard, so the next Paste
			// brings back the cut "\d".
			Menu("menuItemDelete");
			Assert.AreEqual("", p.GetRegexString(RegexVersion.Clr1));
			SelectRow("要素の追加...");
			Menu("menuItemPaste");
			Assert.AreEqual(@"\d", p.GetRegexString(RegexVersion.Clr1), "Delete leaves the clipboard as Cut left it");
			OpenTestRow(0, EditTest("1", null));
			// The same Delete command now removes a test case, because the test list is the active
			// control.
			form.ActiveControl = Tests;
			Tests.Items[0].Selected = true;
			Menu("menuItemDelete");
			Assert.AreEqual(0, p.TestCases.Count);
		}

		[Test]
		public void EditCommandsStayEnabledForAnotherFocusedControl()
		{
			// Mono's SendKeys reaches no control under Xvfb, so only the menu's side is seen here.
			form.ActiveControl = Modal.Get<PropertyGrid>(form, "propertyGrid");
			EditPopup();
			Assert.IsTrue(Enabled("menuItemCut") && Enabled("menuItemCopy") && Enabled("menuItemPaste") && Enabled("menuItemDelete"));
			form.ActiveControl = Elements;
			// With an empty clipboard and the file row selected in the element list, Cut and Paste
			// have nothing to act on.
			Clipboard.Clear();
			EditPopup();
			Assert.IsFalse(Enabled("menuItemCut"), "the document itself cannot be cut");
			Assert.IsFalse(Enabled("menuItemPaste"), "nothing to paste");
		}

		[Test]
		public void GenerateWritesCodeOrShowsWhyNot()
		{
			AddDigits();
			string cs = TempPath("gen.cs"), vb = TempPath("gen.vb"), dll = TempPath("gen.dll");
			File.Delete(cs);
			File.Delete(vb);
			// Without a namespace, generation fails and the error box is answered; the error is
			// messages[1].
			Menu("menuItemGenerate", ChooseFile("GenerateFileDialog", cs), Modal.Answer(DialogResult.OK, messages));
			StringAssert.Contains("Namespace", (string)messages[1], "no namespace: the error box says so");
			Doc.Namespace = "Sample";
			File.Delete(cs);
			// The chosen extension picks the output: .cs gives C#, .vb gives Visual Basic, and
			// .dll asks for a compiled assembly.
			Menu("menuItemGenerate", ChooseFile("GenerateFileDialog", cs));
			Menu("menuItemGenerate", ChooseFile("GenerateFileDialog", vb));
			StringAssert.Contains("namespace Sample", File.ReadAllText(cs));
			StringAssert.Contains("public class Digits : System.Text.RegularExpressions.Regex", File.ReadAllText(cs));
			StringAssert.Contains("Public Class Digits", File.ReadAllText(vb));
			Menu("menuItemGenerate", ChooseFile("GenerateFileDialog", dll), Modal.Answer(DialogResult.OK, messages));
			StringAssert.StartsWith("コードを生成できませんでした。", (string)messages[2], "Mono cannot compile a regex to an assembly");
			// The compilation info still carries the pattern, class name, namespace and public
			// flag that an assembly build would use.
			System.Text.RegularExpressions.RegexCompilationInfo info = ((Pattern)Doc.Children[0]).CreateRegexCompilationInfo("Sample");
			Assert.AreEqual(new object[] {@"\d", "Digits", "Sample", true}, new object[] {info.Pattern, info.Name, info.Namespace, info.IsPublic});
			File.Delete(cs);
			File.Delete(vb);
		}

		[Test]
		public void HelpMenuHasRegexHelpAboutAndRegistration()
		{
			MainMenu help = Modal.Get<MainMenu>(form, "MainMenu");
			// The Help menu is the last top-level item: item 0 is the about box, item 1 the regex
			// help, and the last item is licence registration.
			MenuItem menu = help.MenuItems[help.MenuItems.Count - 1];
			Assert.AreEqual("正規表現のヘルプ...", menu.MenuItems[1].Text);
			Modal.Run(() => menu.MenuItems[1].PerformClick());
			Modal.Run(() => menu.MenuItems[0].PerformClick(), Modal.Answer(DialogResult.OK, messages));
			StringAssert.Contains("正規表現デザイナ RED", (string)messages[1]);
			// "体験版の残り" appears only while the trial has days left, so the about text depends on
			// the trial still running.
			StringAssert.Contains("体験版の残り", (string)messages[1]);
			Modal.Run(() => menu.MenuItems[menu.MenuItems.Count - 1].PerformClick(), dlg =>
			{
				Modal.Get<TextBox>(dlg, "txtKey").Text = "ANY-KEY";
				// The registration dialog refuses the key and stays open, so Cancel closes it; the
				// refusal box is messages[2].
				Modal.Click(dlg, "bOK");
				Assert.IsTrue(dlg.Visible, "the key is refused");
				Modal.Click(dlg, "bCancel");
			}, Modal.Answer(DialogResult.OK, messages));
			StringAssert.Contains("正しくありません", (string)messages[2]);
		}

		[Test]
		public void RegisterWithoutVisualStudioSaysSo()
		{
			// Without Visual Studio, the command says so and writes no editor association under
			// the user's registry key.
			Menu("menuItemRegisterVs", Modal.Answer(DialogResult.OK, messages));
			Assert.AreEqual("Visual Studio.NET が見つかりません", messages[1]);
			Assert.IsNull(Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\VisualStudio\7.0\Default Editors\red"));
		}

		[Test]
		public void StartOpensTheFileGivenOnTheCommandLine()
		{
			string path = TempPath("start.red");
			// Saving this document lets a separate mono process open it as a real command-line
			// argument.
			Document doc = new Document(true);
			new Pattern(doc, "Started");
			doc.Save(path);
			using (System.Diagnostics.Process red = System.Diagnostics.Process.Start("mono", typeof(MainForm).Assembly.Location + " " + path))
			{
				try
				{
					// xdotool fails with BadWindow when another window closes during its search: ask again
					bool found = false;
					// Polls every 200 ms for up to 30 seconds; xdotool exits with 0 once a window
					// whose name starts with "redtests-start - " exists.
					for (DateTime end = DateTime.Now.AddSeconds(30); !found && DateTime.Now < end; System.Threading.Thread.Sleep(200))
					{
						System.Diagnostics.Process find = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("xdotool", "search --name \"^redtests-start - \"") {UseShellExecute = false});
						find.WaitForExit();
						found = find.ExitCode == 0;
					}
					Assert.IsTrue(found, "the window shows the file's name");
				}
				finally { red.Kill(); }
			}
			File.Delete(path);
		}

		[Test]
		public void TextEditorInsertsSpecialCharactersAndEscapesLiteralText()
		{
			StringElement digit = (StringElement)AddDigits().Children[0];
			EditInGrid("Text", dlg =>
			{
				TextBox text = Modal.Get<TextBox>(dlg, "txtRegex");
				// "\d" has no plain-text form, so the editor opens in regex mode.
				Assert.IsTrue(Modal.Get<RadioButton>(dlg, "chkRegex").Checked, "a regex that is no plain text opens as a regex");
				text.Select(0, 0);
				// The first position-character item inserted at the start and the third
				// special-character item at the end turn "\d" into "^\d\d".
				Modal.Get<ContextMenu>(dlg, "mnuPositionChar").MenuItems[0].PerformClick();
				text.Select(text.Text.Length, 0);
				Modal.Get<ContextMenu>(dlg, "mnuSpecialChar").MenuItems[2].PerformClick();
				Modal.Click(dlg, "bOK");
			});
			Assert.AreEqual(@"^\d\d", digit.Text);
			EditInGrid("Text", dlg =>
			{
				RadioButton literal = Modal.Get<RadioButton>(dlg, "chkText");
				TextBox text = Modal.Get<TextBox>(dlg, "txtRegex");
				literal.Checked = true;
				// Raising OnClick runs the switch to literal text, which "\d" cannot make, so a
				// message box refuses it and regex mode stays.
				Raise(literal, "OnClick");
				Assert.IsTrue(Modal.Get<RadioButton>(dlg, "chkRegex").Checked, @"\d has no literal form");
				text.Text = "^ab";
				literal.Checked = true;
				// "^ab" can switch to literal text after the confirmation is answered with Yes,
				// and the box still reads "^ab".
				Raise(literal, "OnClick");
				Assert.AreEqual("^ab", text.Text);
				// In literal mode the typed "a.b" is escaped on OK, giving "a\.b".
				text.Text = "a.b";
				Modal.Click(dlg, "bOK");
			}, Modal.Answer(DialogResult.OK, messages), Modal.Answer(DialogResult.Yes, messages));
			StringAssert.Contains("変更できません", (string)messages[1]);
			StringAssert.Contains("失われます", (string)messages[2]);
			Assert.AreEqual(@"a\.b", digit.Text);
			Assert.AreEqual(@"a\.b", GridItem("Preview").Value);
		}

		[Test]
		public void CharactersEditorHasNoPositionMenu()
		{
			AddDigits();
			SelectRow("要素の追加...");
			Menu("menuItemNewElement", NewElement("chkAnyOfChar"));
			EditInGrid("Characters", dlg =>
			{
				// A character set takes no position characters, so that button is hidden.
				Assert.IsFalse(Modal.Get<Button>(dlg, "bPositionChar").Visible);
				Modal.Get<TextBox>(dlg, "txtRegex").Text = "a-z";
				Modal.Click(dlg, "bOK");
			});
			// The preview wraps the characters in brackets: "a-z" becomes "[a-z]".
			Assert.AreEqual("[a-z]", GridItem("Preview").Value);
		}

		[Test]
		public void RepeatEditorWritesCountedLazyRepeatsAndRefusesNonAtoms()
		{
			StringElement digit = (StringElement)AddDigits().Children[0];
			// The editor refuses to repeat the text "\d" and throws ApplicationException; the
			// single letter "x" is accepted.
			Assert.Catch<ApplicationException>(() => EditInGrid("Repeat"));
			digit.Text = "x";
			EditInGrid("Repeat", dlg =>
			{
				// Row 6 is the repeat with both bounds; with min 2, max 5 and lazy, it writes
				// "{2,5}?".
				Modal.Get<ListBox>(dlg, "list").SelectedIndex = 6;
				Modal.Get<NumericUpDown>(dlg, "numMin").Value = 2;
				Modal.Get<NumericUpDown>(dlg, "numMax").Value = 5;
				Modal.Get<CheckBox>(dlg, "chkLazy").Checked = true;
				Modal.Click(dlg, "bOK");
			});
			Assert.AreEqual("x{2,5}?", digit.GetRegexString(RegexVersion.Clr1));
			EditInGrid("Repeat", dlg =>
			{
				Assert.AreEqual(6, Modal.Get<ListBox>(dlg, "list").SelectedIndex);
				Assert.AreEqual(2, Modal.Get<NumericUpDown>(dlg, "numMin").Value);
				Assert.IsTrue(Modal.Get<CheckBox>(dlg, "chkLazy").Checked);
				Assert.IsTrue(Modal.Get<NumericUpDown>(dlg, "numMax").Enabled);
				// Row 5 has no upper bound, so the max spinner turns off.
				Modal.Get<ListBox>(dlg, "list").SelectedIndex = 5;
				Assert.IsFalse(Modal.Get<NumericUpDown>(dlg, "numMax").Enabled);
				Modal.Click(dlg, "bCancel");
			});
			Assert.AreEqual("{2,5}?", digit.Repeat);
			digit.Repeat = "{150,200}";
			// Counts as large as 150 and 200 must load into the spinners and come back unchanged
			// on OK.
			EditInGrid("Repeat", dlg =>
			{
				Assert.AreEqual(150, Modal.Get<NumericUpDown>(dlg, "numMin").Value);
				Assert.AreEqual(200, Modal.Get<NumericUpDown>(dlg, "numMax").Value);
				Modal.Click(dlg, "bOK");
			});
			Assert.AreEqual("{150,200}", digit.Repeat);
		}

		[Test]
		public void OptionsEditorKeepsTheEcmaScriptRules()
		{
			Pattern p = AddDigits();
			SelectRow("パターン : Digits");
			EditInGrid("Options", dlg =>
			{
				Modal.Get<CheckBox>(dlg, "chkIgnoreCase").Checked = true;
				Modal.Get<CheckBox>(dlg, "chkEcmaScript").Checked = true;
				// ECMAScript may be combined only with IgnoreCase and Multiline, so checking it
				// disables Singleline, and checking Singleline in turn disables ECMAScript.
				Assert.IsFalse(Modal.Get<CheckBox>(dlg, "chkSingleline").Enabled);
				Modal.Click(dlg, "bOK");
			});
			// The value is written in the flags enum's text form, with names joined by ", ".
			Assert.AreEqual("IgnoreCase, ECMAScript", p.Options);
			EditInGrid("Options", dlg =>
			{
				Modal.Get<CheckBox>(dlg, "chkEcmaScript").Checked = false;
				Modal.Get<CheckBox>(dlg, "chkSingleline").Checked = true;
				Assert.IsFalse(Modal.Get<CheckBox>(dlg, "chkEcmaScript").Enabled);
				Modal.Click(dlg, "bOK");
			});
			Assert.AreEqual("IgnoreCase, Singleline", p.Options);
		}

		[Test]
		public void GridSetsNamesAndRefusesInvalidOnes()
		{
			Pattern p = AddDigits();
			Elements.ClearSelected();
			Elements.SelectedItem = p.Children[0];
			Menu("menuItemMakeGroup");
			Elements.ClearSelected();
			Elements.SelectedItem = p.Children[0];
			// Giving the group a name makes it a named group, so the preview gains "?<num>".
			SetInGrid("Name", "num");
			Assert.AreEqual(GroupType.Named, ((GroupElement)p.Children[0]).GroupType);
			Assert.AreEqual(@"(?<num>\d)", GridItem("Preview").Value);
			// A non-capturing group drops the name from the preview.
			SetInGrid("GroupType", GroupType.NonCapturing);
			Assert.AreEqual(@"(?:\d)", GridItem("Preview").Value);
			SelectRow("パターン : Digits");
			// "1st" is not an identifier, so the pattern's Name setter throws through the
			// descriptor.
			Assert.Catch(() => SetInGrid("Name", "1st"));
			SetInGrid("Summary", "数字");
			Assert.AreEqual("数字", p.Summary);
			SelectRow("ファイル");
			SetInGrid("Namespace", "Sample");
			// A namespace containing a space is refused, and the old value stays.
			Assert.Catch(() => SetInGrid("Namespace", "no space"));
			Assert.AreEqual("Sample", Doc.Namespace);
		}
	}
}
