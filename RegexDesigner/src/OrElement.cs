using System.Text;
using System.Xml.Serialization;

namespace RegexDesigner
{
	/// <summary>
	/// Or を表す Element。
	/// (a|b) を作るために、() の Element に | を表す OrElement の子供を作る。
	/// </summary>
	public class OrElement : RepeatableElement
	{
		public override string ToString()
		{
			return this.Prefix + "いずれか";
		}

		/// <summary>
		/// Emits "|" ahead of its own content, so (a|b) is a group holding "a" and then an
		/// OrElement holding "b".
		/// </summary>
		public override void AppendRegex(StringBuilder buf, RegexVersion ver)
		{
			buf.Append("|");
			base.AppendRegex (buf, ver);
		}
	}
}
