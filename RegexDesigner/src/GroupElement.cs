/*
 * Models a regex group that wraps its children in parentheses, and provides the commands that wrap
 * selected elements into a new group or dissolve groups into their parent. GroupType and Name keep
 * each other consistent: giving a name makes the group Named, and leaving Named drops the name.
 * Group and Ungroup take a flag, so one call can either only report whether the command applies or
 * also move the elements.
 */
using System.Xml.Serialization;
using System.ComponentModel;
using System.Collections;
using System.Text;

namespace RegexDesigner
{
	/// <summary>
	/// Element のグループを示すタイプ
	/// </summary>
	public enum GroupType
	{
		/// <summary>
		/// グループ
		/// </summary>
		Normal,
		/// <summary>
		/// 名前付きグループ
		/// </summary>
		Named,
		/// <summary>
		/// 先読み主張などの非キャプチャー グループ
		/// </summary>
		NonCapturing
	}

	/// <summary>
	/// Element のグループ
	/// </summary>
	[DefaultProperty("Name")]
	public class GroupElement : ParentElement
	{
		private string		_name;
		private GroupType	_groupType;

		public GroupElement() : base()
		{
		}

		/// <summary>
		/// グループの種類
		/// </summary>
		[XmlAttribute("type"), Description("グループの種類を指定します。NonCapturing にすると、一致の確認だけが行われて結果はキャプチャーされません。"), DefaultValue(GroupType.Normal)]
		public GroupType GroupType
		{
			get {return _groupType;}
			set
			{
				// This equality guard and the null check in the Name setter keep the two setters
				// from calling each other without end.
				if (value == _groupType) {return;}

				_groupType = value;
				OnPropertyChanged("GroupType");

				if (value != GroupType.Named)
				{
					this.Name = null;
				}
			}
		}

		/// <summary>
		/// グループに付ける名前
		/// </summary>
		[XmlAttribute("name"), Description("グループの名前を指定します。GroupType が Named の時にのみ使用できます。")]
		public string Name
		{
			get {return _name;}
			set
			{
				// A non-null name switches the type to Named, and because that value is Named, the
				// GroupType setter does not clear the name again.
				if (SetProperty("Name", ref _name, value) && _name != null)
				{
					this.GroupType = GroupType.Named;
				}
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
			System.Text.StringBuilder str = new StringBuilder(this.Prefix);
			str.Append("グループ");
			switch (this.GroupType)
			{
				case GroupType.NonCapturing:
					str.Append("（キャプチャーしない）");
					break;
				case GroupType.Named:
					if (_name != null && _name.Length > 0)
					{
						str.Append("（" + _name + "）");
					}
					break;
			}

			return str.ToString();
		}

		public override void AppendRegex(StringBuilder buf, RegexVersion ver)
		{
			switch (this.GroupType)
			{
				case GroupType.Normal:
					buf.Append("(");
					break;
				case GroupType.NonCapturing:
					buf.Append("(?:");
					break;
				case GroupType.Named:
					// A Named group without a name is written as a plain capturing group: name
					// "year" gives "(?<year>", but an empty name gives "(".
					if (_name != null && _name.Length > 0)
					{
						buf.Append("(?<");
						buf.Append(_name);
						buf.Append(">");
					}
					else
					{
						goto case GroupType.Normal;
					}
					break;
			}

			base.AppendRegex (buf, ver);
		}

		/// <summary>
		/// Every group kind is closed with one parenthesis.
		/// </summary>
		protected override void AppendRegexPostfix(StringBuilder buf, RegexVersion ver)
		{
			buf.Append(")");
		}

		public static bool Group(Element[] elements, bool fExec)
		{
			elements = MakeRootList(elements);

			if (elements.Length == 0)
			{
				return false;
			}

			// The new group is inserted before the first qualifying element, and each qualifying
			// element is then moved into it in order. Documents, patterns and end markers stay
			// where they are.
			GroupElement newGroup = new GroupElement();
			bool fGroup = false;
			foreach (Element element in elements)
			{
				if (! (element is Document) && !(element is Pattern) && ! (element is EndOfChildMarkerElement))
				{
					fGroup = true;
					if (fExec)
					{
						if (newGroup.Parent == null)
						{
							newGroup.InsertBefore(element);
						}

						element.Remove();
						newGroup.Add(element);
					}
				}
			}

			return fGroup;
		}

		public static bool Ungroup(Element[] elements, bool fExec)
		{
			bool fUngroup = false;
			foreach (Element element in elements)
			{
				GroupElement grp = element as GroupElement;
				if (grp != null)
				{
					fUngroup = true;

					if (fExec)
					{
						grp.Ungroup();
					}
				}
			}

			return fUngroup;
		}

		public void Ungroup()
		{
			ArrayList list = this.Children;
			Element[] children = (Element[])list.ToArray(typeof(Element));
			foreach (Element elm in children)
			{
				// The group's own end marker goes with the group; the parent keeps its own.
				if (elm is EndOfChildMarkerElement) continue;
				elm.Remove();
				// Each child is inserted before the group in turn, so children a, b, c end up as
				// a, b, c in front of it with their order kept.
				elm.InsertBefore(this);
			}

			this.Remove();
		}

	}
}
