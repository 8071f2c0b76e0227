/*
 * Opens the regex editor in character-set mode, which hides the position button and explains
 * ranges such as 0-9.
 */
using System.Drawing.Design;
using System.Windows.Forms;
using Microsoft.Win32;

namespace RegexDesigner.Design {
	/// <summary>
	/// 文字集合を対象とした正規表現文字列を編集するための UITypeEditor を提供します。
	/// </summary>
	public class RegexCharsTypeEditor : RegexTypeEditor {
		protected override RegexEditorForm CreateEditorForm(string value) {
			return new RegexEditorForm(value, true);
		}
	}
}
