/*
 * Edits one test case's name and text and runs it. OnRun writes both boxes into the test case,
 * asks it for an XML result whose top-level children are matches, and builds the tree from that
 * result; selecting a node highlights its span in the text. OnExpected stores the last result as
 * the expected one, and ShowState compares the current result against it. Because the handlers
 * change the test case directly, the constructor keeps its name, text and expected result so that
 * closing without OK can put them back.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using RegexDesigner;

namespace RedApp
{
	/// <summary>
	/// テスト ケースを編集して実行するフォームです。
	/// </summary>
	public class TestCaseForm : GlueWLib.DialogBase
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtName;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox txtText;
		private System.Windows.Forms.Button bRun;
		private System.Windows.Forms.Button bExpected;
		private System.Windows.Forms.TreeView tree;
		private System.Windows.Forms.Label lResult;

		private TestCase _test;
		private XmlNode _result;
		private string _oldName;
		private string _oldText;
		private XmlNode _oldExpected;

		public TestCaseForm(TestCase test)
		{
			InitializeComponent();
			_test = test;
			_oldName = test.Name;
			_oldText = test.Text;
			_oldExpected = test.Expected;
			txtName.Text = test.Name;
			txtText.Text = test.Text;
			// A test case whose Text is null is not run on opening, so the tree and the result
			// label stay empty until Run is pressed.
			if (test.Text != null) OnRun(null, null);
		}

		#region Windows フォーム デザイナで生成されたコード
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.txtName = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.txtText = new System.Windows.Forms.TextBox();
			this.bRun = new System.Windows.Forms.Button();
			this.bExpected = new System.Windows.Forms.Button();
			this.tree = new System.Windows.Forms.TreeView();
			this.lResult = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// bOK
			// 
			this.bOK.Location = new System.Drawing.Point(250, 352);
			this.bOK.Visible = true;
			// 
			// bCancel
			// 
			this.bCancel.Location = new System.Drawing.Point(338, 352);
			this.bCancel.Visible = true;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(400, 16);
			this.label1.TabIndex = 2;
			this.label1.Text = "名前(&N) :";
			// 
			// txtName
			// 
			this.txtName.Location = new System.Drawing.Point(8, 24);
			this.txtName.Name = "txtName";
			this.txtName.Size = new System.Drawing.Size(400, 19);
			this.txtName.TabIndex = 3;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 52);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(400, 16);
			this.label2.TabIndex = 4;
			this.label2.Text = "テストする文字列(&T) :";
			// 
			// txtText
			// 
			this.txtText.HideSelection = false;
			this.txtText.Location = new System.Drawing.Point(8, 68);
			this.txtText.Multiline = true;
			this.txtText.Name = "txtText";
			this.txtText.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.txtText.Size = new System.Drawing.Size(400, 80);
			this.txtText.TabIndex = 5;
			// 
			// bRun
			// 
			this.bRun.Location = new System.Drawing.Point(8, 156);
			this.bRun.Name = "bRun";
			this.bRun.Size = new System.Drawing.Size(120, 23);
			this.bRun.TabIndex = 6;
			this.bRun.Text = "テストの実行(&R)";
			this.bRun.Click += new System.EventHandler(this.OnRun);
			// 
			// bExpected
			// 
			this.bExpected.Location = new System.Drawing.Point(136, 156);
			this.bExpected.Name = "bExpected";
			this.bExpected.Size = new System.Drawing.Size(160, 23);
			this.bExpected.TabIndex = 7;
			this.bExpected.Text = "結果を期待値にする(&E)";
			this.bExpected.Click += new System.EventHandler(this.OnExpected);
			// 
			// tree
			// 
			this.tree.HideSelection = false;
			this.tree.Location = new System.Drawing.Point(8, 188);
			this.tree.Name = "tree";
			this.tree.Size = new System.Drawing.Size(400, 132);
			this.tree.TabIndex = 8;
			this.tree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.OnSelectNode);
			// 
			// lResult
			// 
			this.lResult.Location = new System.Drawing.Point(8, 328);
			this.lResult.Name = "lResult";
			this.lResult.Size = new System.Drawing.Size(400, 16);
			this.lResult.TabIndex = 9;
			// 
			// TestCaseForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(418, 383);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.lResult,
																		  this.tree,
																		  this.bExpected,
																		  this.bRun,
																		  this.txtText,
																		  this.label2,
																		  this.txtName,
																		  this.label1,
																		  this.bOK,
																		  this.bCancel});
			this.Name = "TestCaseForm";
			this.Text = "テスト ケース";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.OnClosing);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Runs the test on the text in the box and shows the matches as a tree of match, group
		/// and capture nodes.
		/// </summary>
		private void OnRun(object sender, EventArgs e)
		{
			_test.Name = txtName.Text;
			_test.Text = txtText.Text;
			tree.Nodes.Clear();
			// Cleared before the call, so a failed run leaves _result null, which OnExpected reads
			// as nothing to store.
			_result = null;
			try
			{
				_result = _test.GetTestResult();
			}
			catch (Exception ex)
			{
				lResult.Text = ex.Message;
				return;
			}
			foreach (XmlNode match in _result.ChildNodes)
			{
				tree.Nodes.Add(CreateNode(match));
			}
			tree.ExpandAll();
			ShowState();
		}

		private static TreeNode CreateNode(XmlNode node)
		{
			TreeNode item = new TreeNode(TestCase.ToString(node));
			// Each node keeps its XmlNode in Tag so that OnSelectNode can find the span to select.
			item.Tag = node;
			foreach (XmlNode child in node.ChildNodes)
			{
				item.Nodes.Add(CreateNode(child));
			}
			return item;
		}

		private void ShowState()
		{
			if (_test.Expected == null)
				lResult.Text = "期待される結果が設定されていません。";
			else if (_test.CompareTestResult(_result))
				lResult.Text = "期待される結果と一致しました。";
			else
				lResult.Text = "期待される結果と一致しません。";
		}

		private void OnExpected(object sender, EventArgs e)
		{
			OnRun(sender, e);
			if (_result == null) return;
			_test.Expected = _result;
			ShowState();
		}

		private void OnSelectNode(object sender, TreeViewEventArgs e)
		{
			TestCase.SelectText(txtText, (XmlNode)e.Node.Tag);
		}

		/// <summary>
		/// OK keeps the edits; Cancel puts the test case back as it was.
		/// </summary>
		private void OnClosing(object sender, CancelEventArgs e)
		{
			if (DialogResult == DialogResult.OK)
			{
				_test.Name = txtName.Text;
				_test.Text = txtText.Text;
				return;
			}
			_test.Name = _oldName;
			_test.Text = _oldText;
			_test.Expected = _oldExpected;
		}
	}
}
