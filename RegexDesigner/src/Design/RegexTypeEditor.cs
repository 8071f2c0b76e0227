/*
 * Lets a property grid edit a string property through RegexEditorForm as a modal dialog, returning
 * RegexText on OK and the original value otherwise. CreateEditorForm is the hook that
 * RegexCharsTypeEditor overrides to open the form in character-set mode.
 */
using System;
using System.Drawing.Design;
using System.Windows.Forms;
using System.ComponentModel;
using Microsoft.Win32;

namespace RegexDesigner.Design {
	public class RegexTypeEditor : UITypeEditor {
		//=====================================================================
		#region UITypeEditor メンバ
		
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) {
			return UITypeEditorEditStyle.Modal;
		}
		
		public override object EditValue(
			ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			using (RegexEditorForm dlg = CreateEditorForm((string)value)) {
				if (dlg.ShowDialog() == DialogResult.OK) {
					value = dlg.RegexText;
				}
			}
			return value;
		}

		#endregion
		
		protected virtual RegexEditorForm CreateEditorForm(string value) {
			return new RegexEditorForm(value);
		}
	}
}
