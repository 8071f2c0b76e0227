// Stand-in for the maker's GlueWLib library, which cannot be had: only the members that
// RegexDesigner and Red.exe call, written from their callers.
using System.Windows.Forms;

namespace GlueWLib
{
	/// <summary>
	/// A fixed dialog with OK and Cancel buttons; a subclass places them, makes them visible and
	/// adds them to its Controls in its own InitializeComponent.
	/// </summary>
	public class DialogBase : Form
	{
		protected Button bOK;
		protected Button bCancel;

		public DialogBase()
		{
			bOK = new Button();
			bOK.Name = "bOK";
			bOK.Text = "OK";
			bOK.DialogResult = DialogResult.OK;
			bOK.Visible = false;
			bCancel = new Button();
			bCancel.Name = "bCancel";
			bCancel.Text = "キャンセル";
			bCancel.DialogResult = DialogResult.Cancel;
			bCancel.Visible = false;
			AcceptButton = bOK;
			CancelButton = bCancel;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
		}
	}

	/// <summary>
	/// A list item shown by its name that carries a value.
	/// </summary>
	public class NameValuePair
	{
		private string _name;
		private object _value;

		public NameValuePair(string name, object value)
		{
			_name = name;
			_value = value;
		}

		public object Value
		{
			get { return _value; }
		}

		public override string ToString()
		{
			return _name;
		}

		/// <summary>
		/// Turns each "name\tvalue" item of the list into a NameValuePair and selects the one
		/// whose value is the given value.
		/// </summary>
		public static void Create(ListBox list, string value)
		{
			object[] items = new object[list.Items.Count];
			list.Items.CopyTo(items, 0);
			list.Items.Clear();
			foreach (object item in items)
			{
				string text = item.ToString();
				int tab = text.IndexOf('\t');
				NameValuePair pair = tab < 0 ? new NameValuePair(text, text) : new NameValuePair(text.Substring(0, tab), text.Substring(tab + 1));
				list.Items.Add(pair);
				if (Equals(pair.Value, value))
				{
					list.SelectedItem = pair;
				}
			}
		}
	}
}
