/*
 * Provides a modal dialog for editing an element's repeat quantifier, plus the property-grid
 * editor that opens it. The constructor turns the current quantifier into one of the list's
 * templates and fills the count boxes and the lazy checkbox. When the dialog is accepted,
 * RepeatString rebuilds the quantifier from the selected template, the counts and the checkbox.
 */
using System;
using System.Windows.Forms;
using System.Text;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.Drawing.Design;
using System.Drawing;

namespace RegexDesigner.Design
{
	/// <summary>
	/// RepeatEditorForm の概要の説明です。
	/// </summary>
	public class RepeatEditorForm : GlueWLib.DialogBase
	{
		private System.Windows.Forms.ListBox list;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.NumericUpDown numMin;
		private System.Windows.Forms.NumericUpDown numMax;
		private System.Windows.Forms.CheckBox chkLazy;
		/// <summary> 
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public RepeatEditorForm(string repeat)
		{
			InitializeComponent();
			if (repeat == null)
			{
				repeat = "";
			}
			// Counted forms are rewritten into template form: "{2,5}?" sets the counts to 2 and 5
			// and becomes "{{{0},{1}}}?", and "{3}" becomes "{{{0}}}".
			Match mtch = reMinMax.Match(repeat);
			if (mtch.Success)
			{
				StringBuilder buf = new StringBuilder("{{");
				Group g;
				g = mtch.Groups["min"];
				if (g.Success && g.Length > 0)
				{
					numMin.Value = int.Parse(g.Value);
					buf.Append("{0}");
				}
				g = mtch.Groups["sep"];
				if (g.Success && g.Length > 0)
				{
					buf.Append(",");
				}
				g = mtch.Groups["max"];
				if (g.Success && g.Length > 0)
				{
					numMax.Value = int.Parse(g.Value);
					buf.Append("{1}");
				}

				buf.Append("}}");
				g = mtch.Groups["rest"];
				buf.Append(g.Value);
				repeat = buf.ToString();
			}
			// A trailing "?" marks lazy matching only when something precedes it: "+?" becomes "+"
			// with the box checked, while a lone "?" stays as the optional quantifier.
			if (repeat.Length > 1 && repeat.EndsWith("?"))
			{
				chkLazy.Checked = true;
				repeat = repeat.Substring(0, repeat.Length - 1);
			}
			GlueWLib.NameValuePair.Create(list, repeat);
		}

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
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
			this.list = new System.Windows.Forms.ListBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.numMin = new System.Windows.Forms.NumericUpDown();
			this.numMax = new System.Windows.Forms.NumericUpDown();
			this.label3 = new System.Windows.Forms.Label();
			this.chkLazy = new System.Windows.Forms.CheckBox();
			((System.ComponentModel.ISupportInitialize)(this.numMin)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numMax)).BeginInit();
			this.SuspendLayout();
			// 
			// bOK
			// 
			this.bOK.Location = new System.Drawing.Point(122, 242);
			this.bOK.Visible = true;
			// 
			// bCancel
			// 
			this.bCancel.Location = new System.Drawing.Point(210, 242);
			this.bCancel.Visible = true;
			// 
			// list
			// 
			this.list.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right));
			this.list.ItemHeight = 12;
			this.list.Items.AddRange(new object[] {
															 "1 回（くり返しなし）\t",
															 "0 回以上\t*",
															 "1 回以上\t+",
															 "0 回または 1 回（省略可能）\t?",
															 "指定回数くり返し\t{{{0}}}",
															 "指定回数以上\t{{{0},}}",
															 "指定回数以上で指定回数以下\t{{{0},{1}}}"});
			this.list.Location = new System.Drawing.Point(8, 32);
			this.list.Name = "list";
			this.list.Size = new System.Drawing.Size(272, 124);
			this.list.TabIndex = 2;
			this.list.SelectedIndexChanged += new System.EventHandler(this.SelectedIndexChanged);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(100, 16);
			this.label1.TabIndex = 3;
			this.label1.Text = "くり返し回数(&R) :";
			// 
			// label2
			// 
			this.label2.Anchor = ((AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Left));
			this.label2.Location = new System.Drawing.Point(8, 168);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(120, 19);
			this.label2.TabIndex = 4;
			this.label2.Text = "最小くり返し回数(&M) :";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// numMin
			// 
			this.numMin.Anchor = ((AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Left));
			this.numMin.Location = new System.Drawing.Point(136, 168);
			this.numMin.Maximum = new decimal(int.MaxValue);
			this.numMin.Name = "numMin";
			this.numMin.Size = new System.Drawing.Size(56, 19);
			this.numMin.TabIndex = 5;
			// 
			// numMax
			// 
			this.numMax.Anchor = ((AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Left));
			this.numMax.Location = new System.Drawing.Point(136, 192);
			this.numMax.Maximum = new decimal(int.MaxValue);
			this.numMax.Name = "numMax";
			this.numMax.Size = new System.Drawing.Size(56, 19);
			this.numMax.TabIndex = 7;
			// 
			// label3
			// 
			this.label3.Anchor = ((AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Left));
			this.label3.Location = new System.Drawing.Point(8, 192);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(120, 19);
			this.label3.TabIndex = 6;
			this.label3.Text = "最大くり返し回数(&X) :";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// chkLazy
			// 
			this.chkLazy.Anchor = ((AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Left));
			this.chkLazy.Location = new System.Drawing.Point(8, 216);
			this.chkLazy.Name = "chkLazy";
			this.chkLazy.Size = new System.Drawing.Size(128, 24);
			this.chkLazy.TabIndex = 8;
			this.chkLazy.Text = "最短一致を使う(&L)";
			// 
			// RepeatEditorForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(290, 273);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																																 this.chkLazy,
																																 this.numMax,
																																 this.label3,
																																 this.bCancel,
																																 this.bOK,
																																 this.numMin,
																																 this.label2,
																																 this.label1,
																																 this.list});
			this.Name = "RepeatEditorForm";
			this.Text = "繰り返し回数の設定";
			((System.ComponentModel.ISupportInitialize)(this.numMin)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numMax)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Every part is optional, so "{}" also matches; rest captures a lazy "?" right after the
		/// closing brace.
		/// </summary>
		private static Regex reMinMax = new Regex(@"\{(?<min>\d+)?(?<sep>,)?(?<max>\d+)?\}(?<rest>\??)", RegexOptions.Compiled);

		private void SelectedIndexChanged(object sender, EventArgs e)
		{
			GlueWLib.NameValuePair pair = (GlueWLib.NameValuePair)list.SelectedItem;
			string pat = (string)pair.Value;
			// Each count box is enabled only when the selected template has a slot for it.
			numMin.Enabled = (pat.IndexOf("{0}") >= 0);
			numMax.Enabled = (pat.IndexOf("{1}") >= 0);
		}

		public string RepeatString
		{
			get
			{
				GlueWLib.NameValuePair pair = (GlueWLib.NameValuePair)list.SelectedItem;
				string pat = (string)pair.Value;
				// The templates use doubled braces so string.Format emits literal ones:
				// "{{{0},{1}}}" with 2 and 5 gives "{2,5}". Both counts are always passed and
				// unused ones are ignored; a maximum below the minimum is raised to it.
				pat = string.Format(pat, numMin.Value, Math.Max(numMin.Value, numMax.Value));
				if (chkLazy.Checked)
				{
					// The lazy marker follows the quantifier, so "+" becomes "+?".
					pat += "?";
				}
				return pat;
			}
		}
	}

	public class RepeatTypeEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			// CheckRepeatable throws for non-atom elements before the dialog opens; cancelling
			// returns the original value unchanged.
			RepeatableElement ele = (RepeatableElement)context.Instance;
			ele.CheckRepeatable();
			using (RepeatEditorForm frm = new RepeatEditorForm((string)(value)))
			{
				if (frm.ShowDialog() == DialogResult.OK)
				{
					value = frm.RepeatString;
				}
			}
			return value;
		}
	}
}
