/*
 * Emits a bracketed character class from the raw Characters text, negated with "^" when Exclude is
 * set, followed by any quantifier. The text is inserted as written, without escaping.
 */
using System.Text;
using System.ComponentModel;
using System.Xml.Serialization;
using RegexDesigner.Design;
using System.Drawing.Design;

namespace RegexDesigner
{
	/// <summary>
	/// AnyOfCharElement の概要の説明です
	/// </summary>
	public class AnyOfCharElement : RepeatableElement
	{
		private string _chars;
		private bool _exclude = false;

		[DescriptionAttribute("検索する文字を、文字、あるいは範囲として指定します。")]
		[Editor(typeof(RegexCharsTypeEditor), typeof(UITypeEditor))]
		public string Characters
		{
			get
			{
				return _chars;
			}
			set
			{
				SetProperty("Characters", ref _chars, value);
			}
		}

		[DescriptionAttribute("このプロパティを True にすると、指定文字以外に一致します。")]
		[DefaultValue(false)]
		public bool Exclude
		{
			get
			{
				return _exclude;
			}
			set
			{
				SetProperty("Exclude", ref _exclude, value);
			}
		}

		public override bool IsAtom
		{
			get
			{
				return true;
			}
		}

		public override string ToString()
		{
			return Prefix + "いずれかの文字 : " + Characters;
		}

		public override void AppendRegex(StringBuilder buf, RegexVersion ver)
		{
			string chars = Characters;
			// Empty or null Characters emit nothing at all, not even the quantifier, because
			// base.AppendRegex is never reached.
			if (chars == null || chars.Length == 0)
			{
				return;
			}
			buf.Append(Exclude ? "[^" : "[");
			buf.Append(chars);
			buf.Append("]");
			// For "a-z" with Exclude true and Repeat "*", the output is "[^a-z]*".
			base.AppendRegex(buf, ver);
		}
	}
}
