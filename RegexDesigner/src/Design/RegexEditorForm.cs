/*
 * Edits a regular-expression string either as literal text or as raw pattern syntax, switching
 * between them with Regex.Escape and Regex.Unescape. The _isEscaped flag records which form
 * txtRegex currently holds, and RegexText returns pattern form by escaping literal text on the way
 * out. Setting RegexText and clicking either radio button both go through OnTextTypeChanged, which
 * converts the box contents and enables the insert buttons only in pattern mode. The two context
 * menus insert regex tokens taken from their item captions.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace RegexDesigner.Design {
	/// <summary>
	/// 正規表現言語要素の文字列を編集するためのフォームを提供します。
	/// </summary>
	public class RegexEditorForm : GlueWLib.DialogBase {
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtRegex;
		private System.Windows.Forms.RadioButton chkText;
		private System.Windows.Forms.RadioButton chkRegex;
		private System.Windows.Forms.Button bSpecialChar;
		private System.Windows.Forms.ContextMenu mnuSpecialChar;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.MenuItem menuItem7;
		private System.Windows.Forms.MenuItem menuItem9;
		private System.Windows.Forms.MenuItem menuItem10;
		private System.Windows.Forms.MenuItem menuItem11;
		private System.Windows.Forms.MenuItem menuItem12;
		private System.Windows.Forms.MenuItem menuItem13;
		private System.Windows.Forms.MenuItem menuItem14;
		private System.Windows.Forms.MenuItem menuItem15;
		private System.Windows.Forms.Label lIntro;
		private System.Windows.Forms.Button bPositionChar;
		private System.Windows.Forms.ContextMenu mnuPositionChar;
		private System.Windows.Forms.MenuItem menuItem16;
		private System.Windows.Forms.MenuItem menuItem17;
		private System.Windows.Forms.MenuItem menuItem18;
		private System.Windows.Forms.MenuItem menuItem19;
		private System.Windows.Forms.MenuItem menuItem20;
		private System.Windows.Forms.MenuItem menuItem21;
		private System.Windows.Forms.MenuItem menuItem22;

		/// <summary>'Regex.Escape、'Regex.Unescape を実行したかどうかを設定／取得します。</summary>
		private bool _isEscaped = false;

		/// <summary> 
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		//=====================================================================
		public RegexEditorForm(string text, bool charMode) {
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();

			#region コンテキスト メニューのイベントを設定
			// Both menus share one handler, which works out the inserted token from the clicked
			// item's caption.
			foreach (MenuItem menuItem in mnuSpecialChar.MenuItems) {
				menuItem.Click += new EventHandler(OnInsertSpecialChar);
			}
			foreach (MenuItem menuItem in mnuPositionChar.MenuItems) {
				menuItem.Click += new EventHandler(OnInsertSpecialChar);
			}
			#endregion
			
			// モードに応じて編集不可の要素を非表示にします
			if (charMode) {
				bPositionChar.Visible = false;
				lIntro.Text = "一致したい文字を入力します。\n範囲を指定する場合は、マイナス記号を使ってたとえば 0-9 のように入力します。また、マイナス記号を入力する場合は、先頭に入力してください。";
			}
			RegexText = text;
		}

		public RegexEditorForm(string text) : this(text, false) {}
	 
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
			this.label1 = new System.Windows.Forms.Label();
			this.txtRegex = new System.Windows.Forms.TextBox();
			this.chkText = new System.Windows.Forms.RadioButton();
			this.chkRegex = new System.Windows.Forms.RadioButton();
			this.bSpecialChar = new System.Windows.Forms.Button();
			this.mnuSpecialChar = new System.Windows.Forms.ContextMenu();
			this.menuItem10 = new System.Windows.Forms.MenuItem();
			this.menuItem11 = new System.Windows.Forms.MenuItem();
			this.menuItem12 = new System.Windows.Forms.MenuItem();
			this.menuItem13 = new System.Windows.Forms.MenuItem();
			this.menuItem14 = new System.Windows.Forms.MenuItem();
			this.menuItem15 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.menuItem9 = new System.Windows.Forms.MenuItem();
			this.menuItem7 = new System.Windows.Forms.MenuItem();
			this.lIntro = new System.Windows.Forms.Label();
			this.mnuPositionChar = new System.Windows.Forms.ContextMenu();
			this.menuItem16 = new System.Windows.Forms.MenuItem();
			this.menuItem17 = new System.Windows.Forms.MenuItem();
			this.menuItem20 = new System.Windows.Forms.MenuItem();
			this.menuItem21 = new System.Windows.Forms.MenuItem();
			this.menuItem22 = new System.Windows.Forms.MenuItem();
			this.menuItem18 = new System.Windows.Forms.MenuItem();
			this.menuItem19 = new System.Windows.Forms.MenuItem();
			this.bPositionChar = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// bOK
			// 
			this.bOK.Location = new System.Drawing.Point(186, 216);
			this.bOK.Visible = true;
			// 
			// bCancel
			// 
			this.bCancel.Location = new System.Drawing.Point(274, 216);
			this.bCancel.Visible = true;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 72);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(64, 16);
			this.label1.TabIndex = 2;
			this.label1.Text = "文字列(&T) :";
			// 
			// txtRegex
			// 
			this.txtRegex.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right);
			this.txtRegex.Location = new System.Drawing.Point(8, 88);
			this.txtRegex.Multiline = true;
			this.txtRegex.Name = "txtRegex";
			this.txtRegex.ScrollBars = ((System.Windows.Forms.ScrollBars)(ScrollBars.Both));
			this.txtRegex.Size = new System.Drawing.Size(336, 80);
			this.txtRegex.TabIndex = 3;
			this.txtRegex.Text = "";
			// 
			// chkText
			// 
			this.chkText.Anchor = ((AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Left));
			this.chkText.Checked = true;
			this.chkText.Location = new System.Drawing.Point(8, 168);
			this.chkText.Name = "chkText";
			this.chkText.Size = new System.Drawing.Size(328, 24);
			this.chkText.TabIndex = 4;
			this.chkText.TabStop = true;
			this.chkText.Text = "入力したとおりの文字列を検索する文字列として認識する(&M)";
			this.chkText.Click += new System.EventHandler(this.OnTextTypeChanged);
			// 
			// chkRegex
			// 
			this.chkRegex.Anchor = ((AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Left));
			this.chkRegex.Location = new System.Drawing.Point(8, 192);
			this.chkRegex.Name = "chkRegex";
			this.chkRegex.Size = new System.Drawing.Size(216, 16);
			this.chkRegex.TabIndex = 5;
			this.chkRegex.Text = "文字列を正規表現として認識する(&R)";
			this.chkRegex.Click += new System.EventHandler(this.OnTextTypeChanged);
			// 
			// bSpecialChar
			// 
			this.bSpecialChar.Anchor = ((AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Left));
			this.bSpecialChar.Location = new System.Drawing.Point(8, 216);
			this.bSpecialChar.Name = "bSpecialChar";
			this.bSpecialChar.Size = new System.Drawing.Size(88, 23);
			this.bSpecialChar.TabIndex = 6;
			this.bSpecialChar.Text = "特殊文字(&S)";
			this.bSpecialChar.Click += new System.EventHandler(this.bSpecialChar_Click);
			// 
			// mnuSpecialChar
			// 
			this.mnuSpecialChar.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						   this.menuItem10,
																						   this.menuItem11,
																						   this.menuItem12,
																						   this.menuItem13,
																						   this.menuItem14,
																						   this.menuItem15,
																						   this.menuItem2,
																						   this.menuItem1,
																						   this.menuItem3,
																						   this.menuItem5,
																						   this.menuItem4,
																						   this.menuItem6,
																						   this.menuItem9,
																						   this.menuItem7});
			// 
			// menuItem10
			// 
			this.menuItem10.Index = 0;
			this.menuItem10.Text = "任意の空白文字 [\\s]";
			// 
			// menuItem11
			// 
			this.menuItem11.Index = 1;
			this.menuItem11.Text = "空白以外の文字(&S) [\\S]";
			// 
			// menuItem12
			// 
			this.menuItem12.Index = 2;
			this.menuItem12.Text = "10 進数字 [\\d]";
			// 
			// menuItem13
			// 
			this.menuItem13.Index = 3;
			this.menuItem13.Text = "10 進数字以外の文字(&D) [\\D]";
			// 
			// menuItem14
			// 
			this.menuItem14.Index = 4;
			this.menuItem14.Text = "単語に使われる文字 [\\w]";
			// 
			// menuItem15
			// 
			this.menuItem15.Index = 5;
			this.menuItem15.Text = "単語に使われない文字(&W) [\\W]";
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 6;
			this.menuItem2.Text = "タブ(&T)";
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 7;
			this.menuItem1.Text = "改行文字(&N)";
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 8;
			this.menuItem3.Text = "キャリッジ リターン(&R)";
			// 
			// menuItem5
			// 
			this.menuItem5.Index = 9;
			this.menuItem5.Text = "フォーム フィード(&F)";
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 10;
			this.menuItem4.Text = "エスケープ(&E)";
			// 
			// menuItem6
			// 
			this.menuItem6.Index = 11;
			this.menuItem6.Text = "ベル (アラーム) (&A)";
			// 
			// menuItem9
			// 
			this.menuItem9.Index = 12;
			this.menuItem9.Text = "ピリオド (&.)";
			// 
			// menuItem7
			// 
			this.menuItem7.Index = 13;
			this.menuItem7.Text = "\\ 記号 (&\\)";
			// 
			// lIntro
			// 
			this.lIntro.Anchor = ((AnchorStyles)(AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right));
			this.lIntro.Location = new System.Drawing.Point(8, 8);
			this.lIntro.Name = "lIntro";
			this.lIntro.Size = new System.Drawing.Size(336, 56);
			this.lIntro.TabIndex = 7;
			this.lIntro.Text = "正規表現文字列の編集を行います。\r\n検索したい文字列を入力してください。";
			// 
			// mnuPositionChar
			// 
			this.mnuPositionChar.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							this.menuItem16,
																							this.menuItem17,
																							this.menuItem20,
																							this.menuItem21,
																							this.menuItem22,
																							this.menuItem18,
																							this.menuItem19});
			// 
			// menuItem16
			// 
			this.menuItem16.Index = 0;
			this.menuItem16.Text = "文字列または行の先頭(&T) [^]";
			// 
			// menuItem17
			// 
			this.menuItem17.Index = 1;
			this.menuItem17.Text = "文字列または行の末尾(&E) [$]";
			// 
			// menuItem20
			// 
			this.menuItem20.Index = 2;
			this.menuItem20.Text = "文字列の先頭(&A) [\\A]";
			// 
			// menuItem21
			// 
			this.menuItem21.Index = 3;
			this.menuItem21.Text = "文字列の末尾または末尾の改行の前(&Z) [\\Z]";
			// 
			// menuItem22
			// 
			this.menuItem22.Index = 4;
			this.menuItem22.Text = "文字列の末尾 [\\z]";
			// 
			// menuItem18
			// 
			this.menuItem18.Index = 5;
			this.menuItem18.Text = "単語境界(&B) [\\b]";
			// 
			// menuItem19
			// 
			this.menuItem19.Index = 6;
			this.menuItem19.Text = "単語境界以外 [\\B]";
			// 
			// bPositionChar
			// 
			this.bPositionChar.Anchor = ((AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Left));
			this.bPositionChar.Location = new System.Drawing.Point(96, 216);
			this.bPositionChar.Name = "bPositionChar";
			this.bPositionChar.TabIndex = 8;
			this.bPositionChar.Text = "位置(&P)";
			this.bPositionChar.Click += new System.EventHandler(this.bPositionChar_Click);
			// 
			// RegexEditorForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(354, 247);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.bCancel,
																		  this.bOK,
																		  this.bPositionChar,
																		  this.lIntro,
																		  this.bSpecialChar,
																		  this.chkRegex,
																		  this.chkText,
																		  this.txtRegex,
																		  this.label1});
			this.Name = "RegexEditorForm";
			this.Text = "正規表現文字列の編集";
			this.ResumeLayout(false);
		}
		#endregion

		//=====================================================================
		#region プロパティ

		/// <summary>文字列が正規表現として扱われるかどうかを取得します。</summary>
		private bool IsTextRegex {
			get {
				return chkRegex.Checked;
			}
		}

		/// <summary>現在のテキストを取得／設定します。</summary>
		/// <remarks>
		/// このプロパティは、現在指定されているテキスト タイプに基づいて値を取得／設定します。
		/// </remarks>
		public string RegexText {
			get {
				string s = txtRegex.Text;
				// Literal text is escaped here: a.b typed in text mode is returned as a\.b, while
				// pattern-mode text is returned unchanged.
				if (!_isEscaped) {
					s = Regex.Escape(s);
				}
				return s;
			}
			set {
				txtRegex.Text = value;
				// The value is taken as pattern form. Because the text radio button starts
				// checked, the call below tries to unescape it. If the value does not survive an
				// Unescape/Escape round trip or cannot be unescaped, the form switches to pattern
				// mode without a prompt.
				_isEscaped = true;

				OnTextTypeChanged(null, null);	// 表示を設定
			}
		}

		#endregion

		//=====================================================================
		#region イベント

		private void bSpecialChar_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
		}

		/// <summary>
		///	「特殊文字」ボタンのクリックイベントを処理します。
		/// </summary>
		private void bSpecialChar_Click(object sender, System.EventArgs e) {
			Control ctl = (Control)sender;
			// Opens the menu just below the button's bottom-left corner.
			mnuSpecialChar.Show(ctl, new Point(0, ctl.Height));
		}

		/// <summary>
		///	「位置」ボタンのクリックイベントを処理します。
		/// </summary>
		private void bPositionChar_Click(object sender, System.EventArgs e) {
			Control ctl = (Control)sender;
			mnuPositionChar.Show(ctl, new Point(0, ctl.Height));
		}

		/// <summary>
		///	テキストの種類を変更するラジオ ボタンのクリックイベントを処理します。
		/// </summary>
		private void OnTextTypeChanged(object sender, System.EventArgs e) {
			bool fIsRegex = IsTextRegex;
			string str = txtRegex.Text;

			// No conversion runs when the chosen mode already matches the current form, so
			// repeated clicks on the same button leave the text as it is.
			if (fIsRegex != _isEscaped) {
				if (fIsRegex) {
					txtRegex.Text = Regex.Escape(str); 
					_isEscaped = true;
				} else {	// unescape
					string s;
					try {
						s = Regex.Unescape(str);

						// unescape 前の状態に戻せるかどうかでユーザに確認
						if (Regex.Escape(s) != str) {
							// A null sender marks an internal call, which gives up without
							// prompting. A user click asks first, with No as the default, and
							// declining keeps pattern mode.
							if (sender == null || MessageBox.Show(
								this,
								"文字列として表現できない要素が含まれているため、\r\nこのまま変更するとそれらの要素が失われます。\r\n\r\n実行してもよろしいですか?"
								, this.Text
								, MessageBoxButtons.YesNo
								, MessageBoxIcon.Warning
								, MessageBoxDefaultButton.Button2
									) != DialogResult.Yes)
							{
								s = null;
							}
						}
					} catch (Exception ex) {
						s = null;
						// 内部から呼出された場合は例外を投げずラジオ ボタンをリセット
						if (sender != null) {
							GlueWLib.Application2.ShowError(this, "文字列として表現できない要素が含まれているため、変更できません。", ex);
						}	
					}
					if (s != null) {
						txtRegex.Text = s;
						_isEscaped = false;
					} else {
						// Reverting the radio button keeps the displayed mode in step with
						// _isEscaped, which stays true.
						chkRegex.Checked = true;
					}
				}
			}

			bSpecialChar.Enabled = bPositionChar.Enabled = chkRegex.Checked;
		}

		/// <summary>
		///	コンテキスト メニューのクリックイベントを処理します。
		/// </summary>
		private void OnInsertSpecialChar(object sender, System.EventArgs e) {
			MenuItem mnu = (MenuItem)sender;
			string s = mnu.Text;

			// A caption ending in [\s] inserts \s. Captions without brackets fall back to the
			// access key, so (&T) gives \t, (&N) gives \n and (&.) gives \.
			Match m = reSpecialChar.Match(s);
			if (!m.Success) {
				m = reAccessKey.Match(s);
				if (!m.Success) {
					return;
				}
				s = "\\" + Char.ToLower(m.Groups[1].Value[0]);
			} else {
				s = m.Groups[1].Value;
			}

			// クリップボード経由で txtRegex に挿入
			Clipboard.SetDataObject(s);
			// Paste replaces the current selection at the caret with s, and the clipboard still
			// holds s afterwards.
			txtRegex.Paste();

			txtRegex.ScrollToCaret();
		}

		#endregion

		//=====================================================================
		#region フィールド

		/// <summary>特殊文字を [ ] で囲んだパターン</summary>
		private static Regex reSpecialChar = new Regex(@"(?:\[)([^]]+)(?:])", RegexOptions.Compiled);

		/// <summary>アクセスキー パターン</summary>
		private static Regex reAccessKey = new Regex(@"(?:&)(.)", RegexOptions.Compiled);

		#endregion
	}
}
