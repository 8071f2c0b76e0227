/*
 * Lets a property grid edit a RegexOptions value, or its text form, through OptionEditorForm
 * opened as a modal dialog. A string such as "IgnoreCase, Multiline" is parsed into flags, edited,
 * and returned as text again through ToString. On Cancel the incoming value is returned, converted
 * back the same way.
 */
using System;
using System.Drawing.Design;
using System.Windows.Forms;
using System.ComponentModel;
using Microsoft.Win32;
using System.Text.RegularExpressions;

namespace RegexDesigner.Design {
	public class OptionTypeEditor : UITypeEditor {
		//=====================================================================
		#region UITypeEditor メンバ

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) {
			return UITypeEditorEditStyle.Modal;
		}
		
		public override object EditValue(
			ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			bool fIsText = false;
			if (value is string) {
				value = (RegexOptions)Enum.Parse(typeof(RegexOptions), (string)value);
				fIsText = true;
			}

			using (OptionEditorForm dlg = new OptionEditorForm((RegexOptions)value)) {
				if (dlg.ShowDialog() == DialogResult.OK) {
					value = dlg.RegexOptions;
				}
			}
			if (fIsText) {
				value = value.ToString();
			}
			return value;
		}

		#endregion
	}
}
