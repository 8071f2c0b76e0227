/*
 * Shows a pattern's regex in a read-only multiline box, with OK relabelled as the copy button.
 * Only when the dialog ends with OK does it put that same string on the clipboard.
 */
using System;
using System.Windows.Forms;

namespace RedApp
{
	/// <summary>
	/// パターンの正規表現を表示して、クリップボードにコピーするフォームです。
	/// </summary>
	public class CopyRegexForm : GlueWLib.DialogBase
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtRegex;

		public CopyRegexForm()
		{
			InitializeComponent();
		}

		#region Windows フォーム デザイナで生成されたコード
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.txtRegex = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// bOK
			// 
			this.bOK.Location = new System.Drawing.Point(186, 120);
			this.bOK.Text = "コピー";
			this.bOK.Visible = true;
			// 
			// bCancel
			// 
			this.bCancel.Location = new System.Drawing.Point(274, 120);
			this.bCancel.Visible = true;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(336, 16);
			this.label1.TabIndex = 2;
			this.label1.Text = "正規表現(&R) :";
			// 
			// txtRegex
			// 
			this.txtRegex.Location = new System.Drawing.Point(8, 24);
			this.txtRegex.Multiline = true;
			this.txtRegex.Name = "txtRegex";
			this.txtRegex.ReadOnly = true;
			this.txtRegex.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.txtRegex.Size = new System.Drawing.Size(336, 88);
			this.txtRegex.TabIndex = 3;
			// 
			// CopyRegexForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(354, 151);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.txtRegex,
																		  this.label1,
																		  this.bOK,
																		  this.bCancel});
			this.Name = "CopyRegexForm";
			this.Text = "正規表現をコピー";
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Shows the regex; the copy button puts it on the clipboard.
		/// </summary>
		public static void Copy(IWin32Window owner, string regex)
		{
			using (CopyRegexForm dlg = new CopyRegexForm())
			{
				dlg.txtRegex.Text = regex;
				if (dlg.ShowDialog(owner) == DialogResult.OK)
				{
					// Passing true asks the clipboard to keep the data after the application
					// exits.
					Clipboard.SetDataObject(regex, true);
				}
			}
		}
	}
}
