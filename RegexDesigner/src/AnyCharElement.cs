/*
 * Emits "." to match any single character, then the base appends any repeat quantifier; IsAtom
 * being true lets Repeat be set.
 */
using System.Text;
using System.Xml.Serialization;

namespace RegexDesigner
{
	/// <summary>
	/// AnyCharElement の概要の説明です
	/// </summary>
	public class AnyCharElement : RepeatableElement
	{
		public override bool IsAtom
		{
			get
			{
				return true;
			}
		}

		public override string ToString()
		{
			return Prefix + "任意の一文字";
		}

		public override void AppendRegex(StringBuilder buf, RegexVersion ver)
		{
			buf.Append(".");
			base.AppendRegex(buf, ver);
		}
	}
}
