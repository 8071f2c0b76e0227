/*
 * Lets the user pick one kind of regex element from a set of radio buttons and creates a new
 * instance of that kind. Each button's Tag holds the element's Type, so CreateElement walks the
 * controls and needs no code per button.
 */
using System;
using System.Windows.Forms;
using RegexDesigner;

namespace RedApp
{
	/// <summary>
	/// 追加する正規表現要素の種類を選ぶフォームです。
	/// </summary>
	public class NewElementForm : GlueWLib.DialogBase
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.RadioButton chkString;
		private System.Windows.Forms.RadioButton chkAnyChar;
		private System.Windows.Forms.RadioButton chkAnyOfChar;
		private System.Windows.Forms.RadioButton chkOr;
		private System.Windows.Forms.RadioButton chkGroup;

		public NewElementForm()
		{
			InitializeComponent();
		}

		#region Windows フォーム デザイナで生成されたコード
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.chkString = new System.Windows.Forms.RadioButton();
			this.chkAnyChar = new System.Windows.Forms.RadioButton();
			this.chkAnyOfChar = new System.Windows.Forms.RadioButton();
			this.chkOr = new System.Windows.Forms.RadioButton();
			this.chkGroup = new System.Windows.Forms.RadioButton();
			this.SuspendLayout();
			// 
			// bOK
			// 
			this.bOK.Location = new System.Drawing.Point(122, 160);
			this.bOK.Visible = true;
			// 
			// bCancel
			// 
			this.bCancel.Location = new System.Drawing.Point(210, 160);
			this.bCancel.Visible = true;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(272, 16);
			this.label1.TabIndex = 2;
			this.label1.Text = "追加する要素の種類 :";
			// 
			// chkString
			// 
			this.chkString.Checked = true;
			this.chkString.Location = new System.Drawing.Point(8, 32);
			this.chkString.Name = "chkString";
			this.chkString.Size = new System.Drawing.Size(272, 24);
			this.chkString.TabIndex = 3;
			this.chkString.TabStop = true;
			this.chkString.Tag = typeof(StringElement);
			this.chkString.Text = "文字列(&S)";
			// 
			// chkAnyChar
			// 
			this.chkAnyChar.Location = new System.Drawing.Point(8, 56);
			this.chkAnyChar.Name = "chkAnyChar";
			this.chkAnyChar.Size = new System.Drawing.Size(272, 24);
			this.chkAnyChar.TabIndex = 4;
			this.chkAnyChar.Tag = typeof(AnyCharElement);
			this.chkAnyChar.Text = "任意の一文字(&A)";
			// 
			// chkAnyOfChar
			// 
			this.chkAnyOfChar.Location = new System.Drawing.Point(8, 80);
			this.chkAnyOfChar.Name = "chkAnyOfChar";
			this.chkAnyOfChar.Size = new System.Drawing.Size(272, 24);
			this.chkAnyOfChar.TabIndex = 5;
			this.chkAnyOfChar.Tag = typeof(AnyOfCharElement);
			this.chkAnyOfChar.Text = "指定した文字のいずれか(&C)";
			// 
			// chkOr
			// 
			this.chkOr.Location = new System.Drawing.Point(8, 104);
			this.chkOr.Name = "chkOr";
			this.chkOr.Size = new System.Drawing.Size(272, 24);
			this.chkOr.TabIndex = 6;
			this.chkOr.Tag = typeof(OrElement);
			this.chkOr.Text = "いずれか（または）(&O)";
			// 
			// chkGroup
			// 
			this.chkGroup.Location = new System.Drawing.Point(8, 128);
			this.chkGroup.Name = "chkGroup";
			this.chkGroup.Size = new System.Drawing.Size(272, 24);
			this.chkGroup.TabIndex = 7;
			this.chkGroup.Tag = typeof(GroupElement);
			this.chkGroup.Text = "グループ(&G)";
			// 
			// NewElementForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(290, 191);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.chkGroup,
																		  this.chkOr,
																		  this.chkAnyOfChar,
																		  this.chkAnyChar,
																		  this.chkString,
																		  this.label1,
																		  this.bOK,
																		  this.bCancel});
			this.Name = "NewElementForm";
			this.Text = "正規表現要素の追加";
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Each radio button's Tag is the element type it stands for.
		/// </summary>
		public Element CreateElement()
		{
			foreach (Control ctl in Controls)
			{
				RadioButton chk = ctl as RadioButton;
				if (chk != null && chk.Checked)
				{
					// The Tag must be a Type that derives from Element and has a public
					// parameterless constructor; otherwise CreateInstance or the cast throws.
					return (Element)Activator.CreateInstance((Type)chk.Tag);
				}
			}
			// chkString starts checked, so null comes back only if code has cleared every button.
			return null;
		}
	}
}
