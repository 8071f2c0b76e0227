/*
 * A placeholder element whose label invites adding a pattern under the document, or an element
 * anywhere else, indented one level below its parent.
 */
namespace RegexDesigner
{
	/// <summary>
	/// RED ファイルのルートに、子供エンドマーカーとして追加される、目印だけの Element。
	/// </summary>
	public class EndOfChildMarkerElement : Element
	{
		public EndOfChildMarkerElement (ParentElement parent) : base (parent)
		{
		}

		public override string ToString()
		{
			ParentElement parent = this.Parent;

			string add;
			if (parent is Document)
			{
				add = "パターンの追加...";
			}
			else
			{
				add = "要素の追加...";
			}
			return GetPrefix(this.Parent.Level + 1) + add;
		}
	}
}
