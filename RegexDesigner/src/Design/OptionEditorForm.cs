/*
 * Shows a dialog with one check box per RegexOptions flag, and reads or writes the combined flags
 * through the RegexOptions property. Each box's Tag holds a flag name that Enum.Parse turns into
 * its flag, so the property and SetEnabled map boxes to flags without per-box code. Every
 * CheckedChanged runs OnCheckedChanged, which stops ECMAScript from being combined with flags
 * outside the ECMAScript-compatible set.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace RegexDesigner.Design {
	/// <summary>
	/// RegexOptions の値を編集するためのフォーム表示します。
	/// </summary>
	public class OptionEditorForm : GlueWLib.DialogBase {
		private System.Windows.Forms.CheckBox chkCompile;
		private System.Windows.Forms.CheckBox chkEcmaScript;
		private System.Windows.Forms.CheckBox chkIgnoreCase;
		private System.Windows.Forms.CheckBox chkSingleline;
		private System.Windows.Forms.CheckBox chkExplicitCapture;
		private System.Windows.Forms.CheckBox chkRightToLeft;
		private System.Windows.Forms.CheckBox chkIgnoreWhitespace;
		private System.Windows.Forms.CheckBox chkMultiline;
		/// <summary> 
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Flags that may accompany ECMAScript. Any other checked flag disables the ECMAScript box,
		/// and checking ECMAScript disables every box whose flag lies outside this mask.
		/// </summary>
		private const RegexOptions optEcmaCombinations = RegexOptions.ECMAScript | RegexOptions.Compiled | RegexOptions.Multiline | RegexOptions.IgnoreCase;

		public OptionEditorForm(RegexOptions options) {
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();

			// Handlers are attached before the initial options are assigned, so each box the
			// setter checks already triggers OnCheckedChanged.
			foreach (Control ctl in Controls) {
				CheckBox chk = ctl as CheckBox;
				if (chk != null) {
					chk.CheckedChanged += new EventHandler(OnCheckedChanged);
				}
			}

			RegexOptions = options;

			// チェックボックスのイベントハンドラを設定してから呼出
			OnCheckedChanged(null, null);
		}
	
		/// <summary> 
		/// 使用されているリソースをすべてクリーンアップします。
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows フォーム デザイナで生成されたコード
		/// <summary> 
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent() {
			this.chkCompile = new System.Windows.Forms.CheckBox();
			this.chkEcmaScript = new System.Windows.Forms.CheckBox();
			this.chkIgnoreCase = new System.Windows.Forms.CheckBox();
			this.chkSingleline = new System.Windows.Forms.CheckBox();
			this.chkExplicitCapture = new System.Windows.Forms.CheckBox();
			this.chkRightToLeft = new System.Windows.Forms.CheckBox();
			this.chkIgnoreWhitespace = new System.Windows.Forms.CheckBox();
			this.chkMultiline = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// bOK
			// 
			this.bOK.Location = new System.Drawing.Point(122, 224);
			this.bOK.Visible = true;
			// 
			// bCancel
			// 
			this.bCancel.Location = new System.Drawing.Point(210, 224);
			this.bCancel.Visible = true;
			// 
			// chkCompile
			// 
			this.chkCompile.Location = new System.Drawing.Point(8, 8);
			this.chkCompile.Name = "chkCompile";
			this.chkCompile.Size = new System.Drawing.Size(216, 24);
			this.chkCompile.TabIndex = 2;
			this.chkCompile.Tag = "Compiled";
			this.chkCompile.Text = "コンパイルして実行速度を速くする(&C)";
			// 
			// chkEcmaScript
			// 
			this.chkEcmaScript.Location = new System.Drawing.Point(8, 32);
			this.chkEcmaScript.Name = "chkEcmaScript";
			this.chkEcmaScript.Size = new System.Drawing.Size(168, 24);
			this.chkEcmaScript.TabIndex = 3;
			this.chkEcmaScript.Tag = "ECMAScript";
			this.chkEcmaScript.Text = "ECMAScript 互換モード(&E)";
			// 
			// chkIgnoreCase
			// 
			this.chkIgnoreCase.Location = new System.Drawing.Point(8, 56);
			this.chkIgnoreCase.Name = "chkIgnoreCase";
			this.chkIgnoreCase.Size = new System.Drawing.Size(216, 24);
			this.chkIgnoreCase.TabIndex = 4;
			this.chkIgnoreCase.Tag = "IgnoreCase";
			this.chkIgnoreCase.Text = "大文字と小文字の違いを無視する(&I)";
			// 
			// chkSingleline
			// 
			this.chkSingleline.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right);
			this.chkSingleline.Location = new System.Drawing.Point(8, 80);
			this.chkSingleline.Name = "chkSingleline";
			this.chkSingleline.Size = new System.Drawing.Size(272, 32);
			this.chkSingleline.TabIndex = 5;
			this.chkSingleline.Tag = "Singleline";
			this.chkSingleline.Text = "単一行モード（ピリオドが改行文字にも一致するようにする）(&S)";
			// 
			// chkExplicitCapture
			// 
			this.chkExplicitCapture.Location = new System.Drawing.Point(8, 144);
			this.chkExplicitCapture.Name = "chkExplicitCapture";
			this.chkExplicitCapture.Size = new System.Drawing.Size(240, 24);
			this.chkExplicitCapture.TabIndex = 6;
			this.chkExplicitCapture.Tag = "ExplicitCapture";
			this.chkExplicitCapture.Text = "名前のないグループをキャプチャーしない(&X)";
			// 
			// chkRightToLeft
			// 
			this.chkRightToLeft.Location = new System.Drawing.Point(8, 168);
			this.chkRightToLeft.Name = "chkRightToLeft";
			this.chkRightToLeft.Size = new System.Drawing.Size(144, 24);
			this.chkRightToLeft.TabIndex = 7;
			this.chkRightToLeft.Tag = "RightToLeft";
			this.chkRightToLeft.Text = "右から左へ検索する(&R)";
			// 
			// chkIgnoreWhitespace
			// 
			this.chkIgnoreWhitespace.Location = new System.Drawing.Point(8, 192);
			this.chkIgnoreWhitespace.Name = "chkIgnoreWhitespace";
			this.chkIgnoreWhitespace.Size = new System.Drawing.Size(128, 24);
			this.chkIgnoreWhitespace.TabIndex = 8;
			this.chkIgnoreWhitespace.Tag = "IgnorePatternWhitespace";
			this.chkIgnoreWhitespace.Text = "空白を無視する(&W)";
			// 
			// chkMultiline
			// 
			this.chkMultiline.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right);
			this.chkMultiline.Location = new System.Drawing.Point(8, 112);
			this.chkMultiline.Name = "chkMultiline";
			this.chkMultiline.Size = new System.Drawing.Size(272, 32);
			this.chkMultiline.TabIndex = 9;
			this.chkMultiline.Tag = "Multiline";
			this.chkMultiline.Text = "複数行モード（行頭と行末特殊文字が各行で一致するようにする(&M)";
			// 
			// OptionEditorForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(290, 255);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.bCancel,
																		  this.bOK,
																		  this.chkMultiline,
																		  this.chkIgnoreWhitespace,
																		  this.chkRightToLeft,
																		  this.chkExplicitCapture,
																		  this.chkSingleline,
																		  this.chkIgnoreCase,
																		  this.chkEcmaScript,
																		  this.chkCompile});
			this.Name = "OptionEditorForm";
			this.Text = "正規表現のオプション";
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>オプションの状態に応じてコントロールの状態を設定します。</summary>
		private void OnCheckedChanged(object sender, EventArgs e) {
			RegexOptions options = RegexOptions;

			// Example: IgnoreCase|Singleline still leaves Singleline after masking, so fEnabled is
			// false and the ECMAScript box is cleared and greyed out. IgnoreCase|Multiline masks
			// to zero, so the box stays usable.
			bool fEnabled = ((options & ~optEcmaCombinations) == 0);
			chkEcmaScript.Enabled = fEnabled;
			if (!fEnabled) {
				chkEcmaScript.Checked = false;
			}
			// A box counts only when its whole flag lies inside the mask. With ECMAScript checked
			// this disables Singleline, ExplicitCapture, RightToLeft and IgnorePatternWhitespace,
			// and unchecking enables them again.
			SetEnabled(~optEcmaCombinations, !chkEcmaScript.Checked);
		}

		/// <summary> 正規表現オプションを取得／設定します。</summary>
		public RegexOptions RegexOptions {
			get {
				RegexOptions options = 0;
				foreach (Control ctl in Controls) {
					CheckBox chk = ctl as CheckBox;
					if (chk != null && chk.Checked) {
						// Each Tag must be a valid RegexOptions name, or Enum.Parse throws.
						options |= (RegexOptions)Enum.Parse(typeof(RegexOptions), (string)chk.Tag);
					}
				}
				return options;
			}
			set {
				foreach (Control ctl in Controls) {
					CheckBox chk = ctl as CheckBox;
					if (chk != null) {
						RegexOptions flag = (RegexOptions)Enum.Parse(typeof(RegexOptions), (string)chk.Tag);
						chk.Checked = ((value & flag) == flag);
					}
				}
			}
		}

		/// <summary>指定したオプションをチェックボックスの状態を設定します。</summary>
		/// <param name="options">有効／無効フラグを設定対象とする正規表現オプション。</param>
		/// <param name="fEnabled">設定する有効／無効フラグ。</param>
		private void SetEnabled(RegexOptions options, bool fEnabled) {
			foreach (Control ctl in Controls) {
				CheckBox chk = ctl as CheckBox;
				if (chk != null) {
					RegexOptions flg = (RegexOptions)Enum.Parse(typeof(RegexOptions), (string)chk.Tag);
					if ((flg & options) == flg) {
						chk.Enabled = fEnabled;
					}
				}
			} 
		}
	}
}
