/*
 * Stores a literal string or regex fragment and writes it into the pattern as is, ahead of the
 * base class output.
 */
using System.Xml.Serialization;
using System.ComponentModel;
using System.Drawing.Design;
using RegexDesigner.Design;
using System.Text;

namespace RegexDesigner
{
	/// <summary>
	/// 文字列、あるいは正規表現を扱う Element。
	/// </summary>
	[DefaultProperty("Text")]
	public class StringElement : RepeatableElement
	{
		private string _text;

		/// <summary>
		/// 検索対象となる文字列、あるいは正規表現
		/// </summary>
		[XmlAttribute("text"), Description("検索する文字列を、文字列、あるいは正規表現として指定します。"), Editor(typeof(RegexTypeEditor), typeof(UITypeEditor))]
		public string Text
		{
			get {return _text;}
			set
			{
				// Text of two or more characters is not an atom (see IsAtom), so any repeat
				// setting is dropped.
				if (value != null && value.Length > 1)
				{
					Repeat = null;
				}

				SetProperty("Text", ref _text, value);
			}
		}

		/// <summary>
		/// 内包できる Element である場合には false を返します。
		/// Children を作ることができる場合には return false; しておくこと。
		/// </summary>
		public override bool IsAtom
		{
			get
			{
				return _text != null && _text.Length == 1;
			}
		}

		public override string ToString()
		{
			return this.Prefix + "文字列 : " + this.Text;
		}

		public override void AppendRegex(StringBuilder buf, RegexVersion ver)
		{
			string text = Text;
			if (text != null)
			{
				// The text is not escaped, so metacharacters act as regex syntax; "a.b" matches
				// "axb".
				buf.Append(text);
			}

			base.AppendRegex (buf, ver);
		}

	}
}
