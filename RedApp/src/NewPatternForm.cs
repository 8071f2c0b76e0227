/*
 * Asks for a new pattern's name; PatternName reads the text box live. The Closing handler refuses
 * OK while the name is not a valid identifier, so a caller that sees OK gets a usable name.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using RegexDesigner;

namespace RedApp
{
	/// <summary>
	/// 新しいパターンの名前を入力するフォームです。
	/// </summary>
	public class NewPatternForm : GlueWLib.DialogBase
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtName;

		public NewPatternForm()
		{
			InitializeComponent();
		}

		#region Windows フォーム デザイナで生成されたコード
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.txtName = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// bOK
			// 
			this.bOK.Location = new System.Drawing.Point(122, 56);
			this.bOK.Visible = true;
			// 
			// bCancel
			// 
			this.bCancel.Location = new System.Drawing.Point(210, 56);
			this.bCancel.Visible = true;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(272, 16);
			this.label1.TabIndex = 2;
			this.label1.Text = "パターンの名前(&N) :";
			// 
			// txtName
			// 
			this.txtName.Location = new System.Drawing.Point(8, 24);
			this.txtName.Name = "txtName";
			this.txtName.Size = new System.Drawing.Size(272, 19);
			this.txtName.TabIndex = 3;
			// 
			// NewPatternForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(290, 87);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.txtName,
																		  this.label1,
																		  this.bOK,
																		  this.bCancel});
			this.Name = "NewPatternForm";
			this.Text = "正規表現パターンの追加";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.OnClosing);
			this.ResumeLayout(false);
		}
		#endregion

		public string PatternName
		{
			get { return txtName.Text; }
		}

		/// <summary>
		/// The name becomes a generated class name, so OK keeps the dialog open for a name that
		/// Pattern.Name would refuse.
		/// </summary>
		private void OnClosing(object sender, CancelEventArgs e)
		{
			// Cancel, and closing from the window's box, end with a result other than OK and skip
			// the check.
			if (DialogResult != DialogResult.OK) return;
			if (!Element.IsValidIdentifier(PatternName))
			{
				MessageBox.Show(this, "パターンの名前には、クラス名として使える名前を入力してください。", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				e.Cancel = true;
			}
		}
	}
}
