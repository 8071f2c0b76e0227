/*
 * The main window of a regex design tool. It keeps one Document in _doc and shows its elements as
 * a flattened tree in a list box. The selected items appear in a property grid, and the current
 * pattern's test cases appear in a list view. New and open both attach OnPropertyChanged to the
 * document, so any property edit marks it dirty and rebuilds the element list, which then rebuilds
 * the tests. The list selection drives CurrentElement and CurrentPattern, which enable or disable
 * the Edit menu commands. New, Open and closing the window all go through CheckSafeClose before
 * the document is replaced.
 */
namespace RedApp
{
	using System;
	using System.Drawing;
	using System.Collections;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Windows.Forms;
	using System.Reflection;
	using System.IO;
	using System.Threading;

	using GlueWLib;

	using RegexDesigner;
	using RedVsReg;
	using Microsoft.Win32;

	/// <summary>
	/// Redの概要の説明です。
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PropertyGrid propertyGrid;
		private System.Windows.Forms.ListView tests;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		public System.Windows.Forms.ImageList TristateImagesSmall;
		private System.Windows.Forms.ListBox elements;
		private System.Windows.Forms.MainMenu MainMenu;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItemFileOpen;
		private System.Windows.Forms.MenuItem menuItemFileSave;
		private System.Windows.Forms.MenuItem menuItemFileSaveAs;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem menuItemFileExit;
		private System.Windows.Forms.MenuItem menuItemFileNew;
		private System.Windows.Forms.OpenFileDialog openFileDialog;
		private System.Windows.Forms.SaveFileDialog saveFileDialog;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItemCut;
		private System.Windows.Forms.MenuItem menuItemNewPattern;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menuItemNewElement;
		private System.Windows.Forms.MenuItem menuItemNewTestCase;
		private System.Windows.Forms.MenuItem menuItemGenerate;
		private System.Windows.Forms.SaveFileDialog GenerateFileDialog;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.MenuItem menuItemRegisterVs;

		/// <summary> 必要なデザイナ変数です。 </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.MenuItem menuItemCopy;
		private System.Windows.Forms.MenuItem menuItemPaste;
		private System.Windows.Forms.MenuItem menuItemDelete;
		private System.Windows.Forms.MenuItem menuItem9;
		private System.Windows.Forms.MenuItem menuItemMakeGroup;
		private System.Windows.Forms.MenuItem menuItemUngroup;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.Splitter splitter2;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItem7;
		private System.Windows.Forms.MenuItem menuItemCopyRegex;

		//--- Private Fields ---//
		private string _fileName = null;
		/// <summary>
		/// Set by OnPropertyChanged and cleared by new, open and a successful save; CheckSafeClose
		/// reads it after a save attempt to learn whether that save succeeded.
		/// </summary>
		private bool _isDirty = false;
		private RegexDesigner.Document _doc;
		/// <summary>
		/// Set in the constructor, so it refers to the most recently constructed form.
		/// </summary>
		public static MainForm Current;

		public MainForm()
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();

			//--- Main Application ---//
			Current = this;
			// The embedded bitmap is a horizontal strip that AddStrip cuts into 16x13 images.
			// FillTests uses index 0 for a test with no expected value, 1 for a failing test and 2
			// for a passing one.
			Assembly asm = Assembly.GetExecutingAssembly();
			Stream st = asm.GetManifestResourceStream(typeof(MainForm), "Icons.Tristate.bmp");
			TristateImagesSmall.Images.AddStrip(Bitmap.FromStream(st));

			//--- for GlueWLib ---//
			InitializeGlueWLib();

			//--- for Help menu ---//
			MenuItem menu = new MenuItem("正規表現のヘルプ...", new EventHandler(OnHelpRegex));
			// InitializeGlueWLib runs first, so the regex help entry is inserted at position 1 of
			// Register.MenuHelp after the library's help items are added.
			Register.MenuHelp.MenuItems.Add(1, menu);

			// Index 0 holds the executable path, so args[1] is the first user argument. If that
			// file fails to load, FileOpen reports the error and leaves _doc null, so a new
			// document is created instead.
			string[] args = Environment.GetCommandLineArgs();
			if (args.Length > 1) FileOpen(args[1]);
			if (_doc == null) OnFileNew(null, null);
		}

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows フォーム デザイナで生成されたコード 
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainForm));
			this.propertyGrid = new System.Windows.Forms.PropertyGrid();
			this.elements = new System.Windows.Forms.ListBox();
			this.tests = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.TristateImagesSmall = new System.Windows.Forms.ImageList(this.components);
			this.MainMenu = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItemFileNew = new System.Windows.Forms.MenuItem();
			this.menuItemFileOpen = new System.Windows.Forms.MenuItem();
			this.menuItemFileSave = new System.Windows.Forms.MenuItem();
			this.menuItemFileSaveAs = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.menuItemGenerate = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.menuItemRegisterVs = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.menuItemFileExit = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuItemCut = new System.Windows.Forms.MenuItem();
			this.menuItemCopy = new System.Windows.Forms.MenuItem();
			this.menuItemPaste = new System.Windows.Forms.MenuItem();
			this.menuItemDelete = new System.Windows.Forms.MenuItem();
			this.menuItem7 = new System.Windows.Forms.MenuItem();
			this.menuItemCopyRegex = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.menuItemNewPattern = new System.Windows.Forms.MenuItem();
			this.menuItemNewElement = new System.Windows.Forms.MenuItem();
			this.menuItemNewTestCase = new System.Windows.Forms.MenuItem();
			this.menuItem9 = new System.Windows.Forms.MenuItem();
			this.menuItemMakeGroup = new System.Windows.Forms.MenuItem();
			this.menuItemUngroup = new System.Windows.Forms.MenuItem();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.GenerateFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.splitter2 = new System.Windows.Forms.Splitter();
			this.SuspendLayout();
			// 
			// propertyGrid
			// 
			this.propertyGrid.CommandsVisibleIfAvailable = true;
			this.propertyGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.propertyGrid.LargeButtons = false;
			this.propertyGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
			this.propertyGrid.Location = new System.Drawing.Point(171, 0);
			this.propertyGrid.Name = "propertyGrid";
			this.propertyGrid.PropertySort = System.Windows.Forms.PropertySort.Alphabetical;
			this.propertyGrid.Size = new System.Drawing.Size(421, 245);
			this.propertyGrid.TabIndex = 2;
			this.propertyGrid.Text = "PropertyGrid";
			this.propertyGrid.ToolbarVisible = false;
			this.propertyGrid.ViewBackColor = System.Drawing.SystemColors.Window;
			this.propertyGrid.ViewForeColor = System.Drawing.SystemColors.WindowText;
			// 
			// elements
			// 
			this.elements.Dock = System.Windows.Forms.DockStyle.Left;
			this.elements.ItemHeight = 12;
			this.elements.Name = "elements";
			this.elements.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.elements.Size = new System.Drawing.Size(168, 364);
			this.elements.TabIndex = 0;
			this.elements.DoubleClick += new System.EventHandler(this.OnOpenElement);
			this.elements.SelectedIndexChanged += new System.EventHandler(this.OnSelectedElementChanged);
			// 
			// tests
			// 
			this.tests.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																					this.columnHeader1});
			this.tests.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.tests.FullRowSelect = true;
			this.tests.GridLines = true;
			this.tests.HideSelection = false;
			this.tests.Location = new System.Drawing.Point(171, 245);
			this.tests.Name = "tests";
			this.tests.Size = new System.Drawing.Size(421, 128);
			this.tests.SmallImageList = this.TristateImagesSmall;
			this.tests.TabIndex = 4;
			this.tests.View = System.Windows.Forms.View.Details;
			this.tests.DoubleClick += new System.EventHandler(this.OnOpenTest);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "テスト ケース";
			this.columnHeader1.Width = 640;
			// 
			// TristateImagesSmall
			// 
			this.TristateImagesSmall.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.TristateImagesSmall.ImageSize = new System.Drawing.Size(16, 13);
			this.TristateImagesSmall.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// MainMenu
			// 
			this.MainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.menuItem1,
																					 this.menuItem2});
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 0;
			this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuItemFileNew,
																					  this.menuItemFileOpen,
																					  this.menuItemFileSave,
																					  this.menuItemFileSaveAs,
																					  this.menuItem6,
																					  this.menuItemGenerate,
																					  this.menuItem3,
																					  this.menuItemRegisterVs,
																					  this.menuItem5,
																					  this.menuItemFileExit});
			this.menuItem1.Text = "ファイル(&F)";
			// 
			// menuItemFileNew
			// 
			this.menuItemFileNew.Index = 0;
			this.menuItemFileNew.Shortcut = System.Windows.Forms.Shortcut.CtrlN;
			this.menuItemFileNew.Text = "新規作成(&N)";
			this.menuItemFileNew.Click += new System.EventHandler(this.OnFileNew);
			// 
			// menuItemFileOpen
			// 
			this.menuItemFileOpen.Index = 1;
			this.menuItemFileOpen.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
			this.menuItemFileOpen.Text = "開く(&O)...";
			this.menuItemFileOpen.Click += new System.EventHandler(this.OnFileOpen);
			// 
			// menuItemFileSave
			// 
			this.menuItemFileSave.Index = 2;
			this.menuItemFileSave.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
			this.menuItemFileSave.Text = "上書き保存(&S)";
			this.menuItemFileSave.Click += new System.EventHandler(this.OnFileSave);
			// 
			// menuItemFileSaveAs
			// 
			this.menuItemFileSaveAs.Index = 3;
			this.menuItemFileSaveAs.Text = "名前を付けて保存(&A)...";
			this.menuItemFileSaveAs.Click += new System.EventHandler(this.OnFileSaveAs);
			// 
			// menuItem6
			// 
			this.menuItem6.Index = 4;
			this.menuItem6.Text = "-";
			// 
			// menuItemGenerate
			// 
			this.menuItemGenerate.Index = 5;
			this.menuItemGenerate.Text = "コードの生成(&G)...";
			this.menuItemGenerate.Click += new System.EventHandler(this.OnGenerate);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 6;
			this.menuItem3.Text = "-";
			// 
			// menuItemRegisterVs
			// 
			this.menuItemRegisterVs.Index = 7;
			this.menuItemRegisterVs.Text = "Visual Studio.NET への登録(&R)...";
			this.menuItemRegisterVs.Click += new System.EventHandler(this.OnRegisterVs);
			// 
			// menuItem5
			// 
			this.menuItem5.Index = 8;
			this.menuItem5.Text = "-";
			// 
			// menuItemFileExit
			// 
			this.menuItemFileExit.Index = 9;
			this.menuItemFileExit.Text = "終了(&X)";
			this.menuItemFileExit.Click += new System.EventHandler(this.OnFileExit);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 1;
			this.menuItem2.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuItemCut,
																					  this.menuItemCopy,
																					  this.menuItemPaste,
																					  this.menuItemDelete,
																					  this.menuItem7,
																					  this.menuItemCopyRegex,
																					  this.menuItem4,
																					  this.menuItemNewPattern,
																					  this.menuItemNewElement,
																					  this.menuItemNewTestCase,
																					  this.menuItem9,
																					  this.menuItemMakeGroup,
																					  this.menuItemUngroup});
			this.menuItem2.Text = "編集(&E)";
			this.menuItem2.Popup += new System.EventHandler(this.OnEditPopup);
			// 
			// menuItemCut
			// 
			this.menuItemCut.Index = 0;
			this.menuItemCut.Shortcut = System.Windows.Forms.Shortcut.CtrlX;
			this.menuItemCut.Text = "切り取り(&T)";
			this.menuItemCut.Click += new System.EventHandler(this.OnEditCut);
			// 
			// menuItemCopy
			// 
			this.menuItemCopy.Index = 1;
			this.menuItemCopy.Shortcut = System.Windows.Forms.Shortcut.CtrlC;
			this.menuItemCopy.Text = "コピー(&C)";
			this.menuItemCopy.Click += new System.EventHandler(this.OnEditCopy);
			// 
			// menuItemPaste
			// 
			this.menuItemPaste.Index = 2;
			this.menuItemPaste.Shortcut = System.Windows.Forms.Shortcut.CtrlV;
			this.menuItemPaste.Text = "貼り付け(&P)";
			this.menuItemPaste.Click += new System.EventHandler(this.OnEditPaste);
			// 
			// menuItemDelete
			// 
			this.menuItemDelete.Index = 3;
			this.menuItemDelete.Shortcut = System.Windows.Forms.Shortcut.Del;
			this.menuItemDelete.Text = "削除(&D)";
			this.menuItemDelete.Click += new System.EventHandler(this.OnEditDelete);
			// 
			// menuItem7
			// 
			this.menuItem7.Index = 4;
			this.menuItem7.Text = "-";
			// 
			// menuItemCopyRegex
			// 
			this.menuItemCopyRegex.Index = 5;
			this.menuItemCopyRegex.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftC;
			this.menuItemCopyRegex.Text = "正規表現をコピー(&R)...";
			this.menuItemCopyRegex.Click += new System.EventHandler(this.OnCopyRegex);
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 6;
			this.menuItem4.Text = "-";
			// 
			// menuItemNewPattern
			// 
			this.menuItemNewPattern.Index = 7;
			this.menuItemNewPattern.Text = "正規表現パターンの追加(&P)...";
			this.menuItemNewPattern.Click += new System.EventHandler(this.OnNewPattern);
			// 
			// menuItemNewElement
			// 
			this.menuItemNewElement.Index = 8;
			this.menuItemNewElement.Shortcut = System.Windows.Forms.Shortcut.CtrlE;
			this.menuItemNewElement.Text = "正規表現要素の追加(&E)...";
			this.menuItemNewElement.Click += new System.EventHandler(this.OnNewElement);
			// 
			// menuItemNewTestCase
			// 
			this.menuItemNewTestCase.Index = 9;
			this.menuItemNewTestCase.Text = "テスト ケースの追加(&T)...";
			this.menuItemNewTestCase.Click += new System.EventHandler(this.OnNewTest);
			// 
			// menuItem9
			// 
			this.menuItem9.Index = 10;
			this.menuItem9.Text = "-";
			// 
			// menuItemMakeGroup
			// 
			this.menuItemMakeGroup.Index = 11;
			this.menuItemMakeGroup.Text = "グループ化(&G)";
			this.menuItemMakeGroup.Click += new System.EventHandler(this.OnMakeGroup);
			// 
			// menuItemUngroup
			// 
			this.menuItemUngroup.Index = 12;
			this.menuItemUngroup.Text = "グループ解除(&N)";
			this.menuItemUngroup.Click += new System.EventHandler(this.OnUngroup);
			// 
			// openFileDialog
			// 
			this.openFileDialog.DefaultExt = "red";
			this.openFileDialog.Filter = "正規表現 (*.red)|*.red|すべてのファイル|*.*";
			// 
			// saveFileDialog
			// 
			this.saveFileDialog.FileName = "regex";
			this.saveFileDialog.Filter = "正規表現 (*.red)|*.red|すべてのファイル|*.*";
			// 
			// GenerateFileDialog
			// 
			this.GenerateFileDialog.Filter = "C# ファイル (*.cs)|*.cs|VB ファイル (*.vb)|*.vb|アセンブリ (*.dll)|*.dll";
			this.GenerateFileDialog.Title = "コードの生成";
			// 
			// splitter1
			// 
			this.splitter1.Location = new System.Drawing.Point(168, 0);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(3, 373);
			this.splitter1.TabIndex = 1;
			this.splitter1.TabStop = false;
			// 
			// splitter2
			// 
			this.splitter2.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.splitter2.Location = new System.Drawing.Point(171, 242);
			this.splitter2.Name = "splitter2";
			this.splitter2.Size = new System.Drawing.Size(421, 3);
			this.splitter2.TabIndex = 3;
			this.splitter2.TabStop = false;
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(592, 373);
			this.Controls.Add(this.splitter2);
			this.Controls.Add(this.propertyGrid);
			this.Controls.Add(this.tests);
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.elements);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.MainMenu;
			this.Name = "MainForm";
			this.Text = "正規表現デザイナ RED";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.OnClosing);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// アプリケーションのメイン エントリ ポイントです。
		/// </summary>
		[STAThread]
		static void Main()
		{
			Application.Run(new MainForm());
		}

		private void InitializeGlueWLib()
		{
			BusyState.DefaultOwner = this;
			Options.InitializeGlueWLib();
			Register.AddHelpMenuItems(MainMenu, false);
		}

		#region Private Properties ---
		string FileName
		{
			get { return _fileName; }
			// The title is the file name without its extension plus " - " and the application
			// title; for example, a path ending in regex.red gives "regex - " followed by the
			// title. A null path shows the title alone.
			set
			{
				_fileName = value;
				this.Text = _fileName != null ?
					Path.GetFileNameWithoutExtension(value) + " - " + Application2.Title
					: Application2.Title;
			}
		}

		/// <summary>
		/// Handler attached to each document that New or Open installs.
		/// </summary>
		private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			_isDirty = true;
			FillElements();
		}

		/// <summary>
		/// Null when nothing is selected. An end-of-child marker resolves through its parent, so
		/// selecting the placeholder at the end of a pattern still yields that pattern.
		/// </summary>
		Pattern CurrentPattern
		{
			get
			{
				Element e = CurrentElement;
				if (e == null) return null;
				if (e is EndOfChildMarkerElement) e = e.Parent;
				return e.Pattern;
			}
		}
		#endregion

		private void OnNewPattern(object sender, EventArgs e)
		{
			using (NewPatternForm dlg = new NewPatternForm())
			{
				if (dlg.ShowDialog(this) != DialogResult.OK) return;
				Pattern p = new Pattern(_doc, dlg.PatternName);
				// The list allows multiple selection, so it is cleared first to leave only the new
				// pattern selected.
				elements.ClearSelected();
				elements.SelectedItem = p;
			}
		}

		/// <summary>
		/// Rebuilds the list and then restores the previous selection by reference. If that item is
		/// gone, index 0 is selected, which is always the document because it is added first. The
		/// tests are refreshed afterwards.
		/// </summary>
		private void FillElements()
		{
			ListBox ls = elements;
			object c = ls.SelectedItem;
			ls.BeginUpdate();
			try
			{
				ListBox.ObjectCollection items = ls.Items;
				items.Clear();
				FillElements(items, _doc);
				ls.SelectedItem = c;
				if (ls.SelectedItems.Count == 0) ls.SelectedIndex = 0;
			}
			finally
			{
				ls.EndUpdate();
			}
			FillTests();
		}

		/// <summary>
		/// Depth-first preorder with each parent before its children, for example document, pattern
		/// A, A's children, then pattern B.
		/// </summary>
		private void FillElements(ListBox.ObjectCollection items, Element element)
		{
			items.Add(element);
			ParentElement par = element as ParentElement;
			if (par != null)
			{
				foreach (Element ch in par.Children)
					FillElements(items, ch);
			}
		}

		private void OnSelectedElementChanged(object sender, System.EventArgs e)
		{
			// The grid edits all selected items together, while the test list follows only the
			// pattern of the current element.
			propertyGrid.SelectedObjects = SelectedElements;
			FillTests();
		}

		private void OnOpenElement(object sender, System.EventArgs e)
		{
			Element o = CurrentElement;
			// Only the end-of-child placeholder responds to a double-click. A placeholder directly
			// under the document adds a pattern; any other placeholder adds an element before
			// itself.
			if (!(o is EndOfChildMarkerElement)) return;
			if (o.Parent is Document)
				OnNewPattern(sender, e);
			else
				OnNewElement(sender, e);
		}

		bool CanNewElement
		{
			get
			{
				Element e = CurrentElement;
				if (e == null) return false;
				return e.CanInsertBefore;
			}
		}

		private void OnNewElement(object sender, EventArgs e)
		{
			if (!CanNewElement) return;
			Element current = CurrentElement;
			using (NewElementForm dlg = new NewElementForm())
			{
				if (dlg.ShowDialog(this) != DialogResult.OK) return;
				Element o = dlg.CreateElement();
				// The new element goes before the selected one, and the list is rebuilt so it
				// appears in the list before it is selected.
				o.InsertBefore(current);
				FillElements();
				CurrentElement = o;
			}
		}

		private Element CurrentElement
		{
			get { return (Element)elements.SelectedItem; }
			set
			{
				elements.ClearSelected();
				elements.SelectedItem = value;
			}
		}

		private Element[] SelectedElements
		{
			get { return GetSelectedElements(null); }
		}

		/// <summary>
		/// With a null type every selected item is returned; otherwise only items assignable to the
		/// type are kept. The cast requires every kept item to be an Element.
		/// </summary>
		private Element[] GetSelectedElements(Type type)
		{
			ArrayList list = new ArrayList();
			foreach (object o in elements.SelectedItems)
			{
				if (type == null || type.IsAssignableFrom(o.GetType()))
					list.Add(o);
			}
			return (Element[])list.ToArray(typeof(Element));
		}

		/// <summary>
		/// Remembers the selected test cases by their Tag, rebuilds the rows and reselects the
		/// matching ones. When there is no pattern, the return still runs EndUpdate and leaves the
		/// list empty.
		/// </summary>
		private void FillTests()
		{
			ListView ls = tests;
			ListView.ListViewItemCollection items = ls.Items;
			ls.BeginUpdate();
			try
			{
				ArrayList tsts = new ArrayList();
				foreach (ListViewItem item in ls.SelectedItems)
				{
					tsts.Add(item.Tag);
				}
				items.Clear();
				Pattern pattern = CurrentPattern;
				if (pattern == null) return;
				foreach (TestCase tst in pattern.TestCases)
				{
					ListViewItem item = items.Add(tst.ToString());
					item.ImageIndex = 0;
					// A test that has no expected value keeps image 0. A test that throws while
					// running also keeps image 0 instead of being shown as failed.
					if (tst.Expected != null)
					{
						try
						{
							item.ImageIndex = tst.RunTest() ? 2 : 1;
						}
						catch (Exception) {}
					}
					item.Tag = tst;
					if (tsts.IndexOf(tst) >= 0) item.Selected = true;
				}
				// This trailing row has a null Tag, which OnOpenTest uses to recognise a request
				// for a new test case.
				items.Add("テスト ケースの追加...");
			}
			finally
			{
				ls.EndUpdate();
			}
		}

		private void OnNewTest(object sender, EventArgs e)
		{
			Pattern p = CurrentPattern;
			// The Edit menu disables this command when there is no current pattern.
			if (p == null) throw new ArgumentNullException("CurrentPattern");
			TestCase tst = new TestCase(p);
			using (TestCaseForm dlg = new TestCaseForm(tst))
			{
				if (dlg.ShowDialog(this) != DialogResult.OK)
				{
					// Any result other than OK passes the new test case to p.Remove and leaves the
					// list unchanged.
					p.Remove(tst);
					return;
				}
			}
			FillTests();
		}

		private void OnOpenTest(object sender, System.EventArgs e)
		{
			// A selected row with a null Tag is the trailing add row, so the double-click becomes
			// a new test. Otherwise the first selected test is edited, and the list is refreshed
			// whatever the dialog returns.
			TestCase[] ary = GetSelectedTests(true);
			if (ary.Length >= 1)
			{
				OnNewTest(sender, e);
				return;
			}
			ary = SelectedTests;
			if (ary.Length == 0) return;
			TestCase tst = ary[0];
			using (TestCaseForm dlg = new TestCaseForm(tst))
			{
				dlg.ShowDialog(this);
			}
			FillTests();
		}

		private TestCase[] SelectedTests
		{
			get { return GetSelectedTests(false); }
		}

		private TestCase[] GetSelectedTests(bool fNullTag)
		{
			ArrayList list = new ArrayList();
			foreach (ListViewItem o in tests.SelectedItems)
			{
				// A true flag collects rows whose Tag is null, which gives an array of nulls; a
				// false flag collects rows that carry a test case.
				if (fNullTag == (o.Tag == null)) list.Add(o.Tag);
			}
			return (TestCase[])list.ToArray(typeof(TestCase));
		}

		private void OnFileNew(object sender, EventArgs e)
		{
			if (!CheckSafeClose()) return;
			FileName = null;
			_isDirty = false;
			_doc = new Document(true);
			_doc.PropertyChanged += new PropertyChangedEventHandler(OnPropertyChanged);
			FillElements();
		}

		private void OnFileOpen(object sender, EventArgs e)
		{
			if (!CheckSafeClose()) return;
			if (openFileDialog.ShowDialog(this) == DialogResult.OK)
				FileOpen(openFileDialog.FileName);
		}

		private void FileOpen(string path)
		{
			try
			{
				// The document is loaded into a local first, so a load failure leaves the current
				// document and file name untouched.
				Document d = Document.Load(path);
				FileName = path;
				_isDirty = false;
				_doc = d;
				_doc.PropertyChanged += new PropertyChangedEventHandler(OnPropertyChanged);
				FillElements();
			}
			catch (Exception ex)
			{
				Application2.ShowError(this, string.Format("ファイル {0} を開けませんでした。", path), ex);
			}
		}

		private void OnFileSave(object sender, System.EventArgs e)
		{
			if (FileName == null)
			{
				OnFileSaveAs(sender, e);
				return;
			}
			FileSave(FileName);
		}

		private void OnFileSaveAs(object sender, System.EventArgs e)
		{
			if (FileName != null) saveFileDialog.FileName = FileName; 
			if (saveFileDialog.ShowDialog(this) != DialogResult.OK) return;
			// The file name is assigned before saving, so a failed save still changes the title
			// and the target of later saves.
			FileName = saveFileDialog.FileName;
			FileSave(FileName);
		}

		private void FileSave(string path)
		{
			try
			{
				_doc.Save(path);
				// Reached only when Save does not throw, which is what lets CheckSafeClose detect
				// a failed save.
				_isDirty = false;
			}
			catch (Exception ex)
			{
				Application2.ShowError(this, string.Format("ファイル {0} を保存できませんでした。", path), ex);
			}
		}

		private void OnGenerate(object sender, System.EventArgs e)
		{
			if (!Register.IsRegisteredOrTrial(this)) return;
			// Suggests the document path without its extension; with no file name, ChangeExtension
			// returns null and the dialog gets no suggestion.
			GenerateFileDialog.FileName = Path.ChangeExtension(FileName, null);
			if (GenerateFileDialog.ShowDialog(this) != DialogResult.OK) return;
			try
			{
				_doc.Generate(GenerateFileDialog.FileName);
			}
			catch (Exception ex)
			{
				Application2.ShowError(this, "コードを生成できませんでした。", ex);
			}
		}

		private void OnRegisterVs(object sender, System.EventArgs e)
		{
			if (!Registerer.IsVsInstalled)
			{
				MessageBox.Show(this, "Visual Studio.NET が見つかりません", "VisualStudio.Net への登録");
				return;
			}
			try
			{
				DialogResult ret = MessageBox.Show(this, "VisualStudio.Net にカスタム ツールとして登録しますか?\r\n\r\n" +
					"[いいえ] をクリックすると、登録を解除します。",
					"VisualStudio.Net への登録", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button3);
				// Yes registers, No unregisters, and Cancel, which is the default button, does
				// nothing.
				switch (ret)
				{
					case DialogResult.Yes:
						Registerer.RegisterWithUi(this, true);
						break;
					case DialogResult.No:
						Registerer.RegisterWithUi(this, false);
						break;
				}
			}
			catch (Exception ex)
			{
				Application2.ShowError(null, "Visual Studio.NET へ登録できませんでした。", ex);
			}
		}

		private void OnFileExit(object sender, System.EventArgs e)
		{
			Close();
		}

		private void OnClosing(object sender, CancelEventArgs e)
		{
			// Closing is cancelled when the user picks Cancel in the save prompt, or when the save
			// that Yes asks for does not happen.
			e.Cancel = !CheckSafeClose();
		}

		private bool CheckSafeClose()
		{
			// A clean document closes with no prompt. Yes saves first, and a cancelled or failed
			// save keeps the document; No drops the changes.
			if (!_isDirty) return true;
			DialogResult ret = MessageBox.Show(this, string.Format(
				"ファイル {0} は変更されています。\r\n\r\n保存しますか?",
				FileName != null ? FileName : "名前なし"),
				Application2.Title, MessageBoxButtons.YesNoCancel,
				MessageBoxIcon.Question);
			if (ret == DialogResult.Cancel) return false;
			// When there is no file name, this opens Save As, and the user can still cancel that
			// dialog, so the document stays dirty.
			if (ret == DialogResult.Yes) OnFileSave(null, null);
			return !_isDirty || ret == DialogResult.No;
		}

		private void OnEditPopup(object sender, EventArgs e)
		{
			// Calling the helpers with false flags only asks whether the action is possible and
			// performs nothing.
			menuItemCut.Enabled = menuItemCopy.Enabled = menuItemDelete.Enabled = CutCopy(false, false);
			menuItemPaste.Enabled = PasteCore(false);
			menuItemCopyRegex.Enabled = CurrentPattern != null;
			menuItemNewElement.Enabled = CanNewElement;
			menuItemNewTestCase.Enabled = CurrentPattern != null;
			menuItemMakeGroup.Enabled = GroupElement.Group(SelectedElements, false);
			menuItemUngroup.Enabled = GroupElement.Ungroup(SelectedElements, false);
		}

		private void OnEditCut(object sender, System.EventArgs e)
		{
			CutCopy(true, true);
		}

		private void OnEditCopy(object sender, System.EventArgs e)
		{
			CutCopy(false, true);
		}

		private void OnEditPaste(object sender, System.EventArgs e)
		{
			PasteCore(true);
		}

		private void OnEditDelete(object sender, System.EventArgs e)
		{
			CutCopy(true, false);
		}

		/// <summary>
		/// Acts according to which control has focus. For any other control, the keystrokes are
		/// sent to it instead: cut and copy together send Ctrl+X, cut alone (Delete) sends Del, and
		/// copy sends Ctrl+C. That path always returns true, so the menu items stay enabled.
		/// </summary>
		private bool CutCopy(bool fCut, bool fCopy)
		{
			Control activeControl = ActiveControl;
			if (activeControl == elements)
			{
				return ClipboardManager.CutCopy(SelectedElements, fCut, fCopy);
			}
			else if (activeControl == tests)
			{
				return ClipboardManager.CutCopy(SelectedTests, fCut, fCopy);
			}
			if (fCut) SendKeys.Send(fCopy ? "^X" : "{DEL}");
			else if (fCopy) SendKeys.Send("^C");
			return true;
		}

		private bool PasteCore(bool fPaste)
		{
			Control activeControl = ActiveControl;
			if (activeControl == elements || activeControl == tests)
			{
				// With either list focused, the selected elements are passed as the paste target.
				return ClipboardManager.Paste(SelectedElements, fPaste);
			}
			if (fPaste) SendKeys.Send("^V");
			return true;
		}

		private void OnCopyRegex(object sender, System.EventArgs e)
		{
			if (!Register.IsRegisteredOrTrial(this)) return;
			Pattern pat = CurrentPattern;
			// The menu enables this only when CurrentPattern is non-null.
			CopyRegexForm.Copy(this, pat.Preview);
		}

		private void OnMakeGroup(object sender, EventArgs e)
		{
			GroupElement.Group(SelectedElements, true);
		}

		private void OnUngroup(object sender, EventArgs e)
		{
			GroupElement.Ungroup(SelectedElements, true);
		}

		private void OnHelpRegex(object sender, EventArgs e)
		{
			bool fMsdnAvail = false;
			using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"PROTOCOLS\Handler\ms-help"))
			{ // Visual Studio.NET 2003 の場合
				// The help is shown locally when the registry has a handler for the local help
				// protocol with a CLSID value; otherwise online pages are used.
				fMsdnAvail = key != null && key.GetValue("CLSID") != null;
			}
			// The hidden key forces the online pages even when local help is present.
			if (Application2.IsHiddenKeyPressed) fMsdnAvail = false;
			// ms-help://Ms.MSDNVS.1033/MS.MSDN.vspcs/cpgenref/html/cpconregularexpressionslanguageelements.htm
			string url = "/cpgenref/html/cpconregularexpressionslanguageelements";
			if (!fMsdnAvail)
			{
				// A lowercased UI culture of ja-jp picks the Japanese online page; every other
				// culture gets the English one.
				switch (Thread.CurrentThread.CurrentUICulture.Name.ToLower())
				{
					case "ja-jp":
						url = "http://www.microsoft.com/japan/msdn/library/ja" + url + ".asp";
						break;
					default:
						url = "http://msdn.microsoft.com/library/en-us" + url + ".asp";
						break;
				}
			}
			else {
				url = "ms-help://MS.VSCC/MS.MSDNVS.1041" + url + ".htm";
			}
			try
			{
				// The shell opens the address with its registered handler, and any failure is
				// ignored.
				Process.Start(url);
			}
			catch {}
		}
	}
}
