/*
 * Forms the base of the designer's element tree: each node knows its Parent, and parents own the
 * child lists. It supplies tree queries (ancestry, depth, nearest ancestor of a given type) and
 * property setters whose change notifications climb the Parent chain. XML round-tripping is
 * bracketed by the OnBeforeSerialize and OnAfterDeserialized hooks. Regex text is built by
 * AppendRegex overrides that write into one shared StringBuilder.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Text;
using System.Collections;
using System.CodeDom;
using System.Drawing.Design;
using System.CodeDom.Compiler;
using System.Xml;
using System.IO;
using RegexDesigner.Design;

namespace RegexDesigner
{
	/// <summary>
	/// Element の概要の説明です
	/// </summary>
	public abstract class Element
	{
		[XmlIgnore]
		public ParentElement Parent;

		/// <summary>
		/// Passing a parent appends this element through ParentElement.Add, which also sets Parent;
		/// with null the element stays detached.
		/// </summary>
		public Element(ParentElement parent)
		{
			if (parent != null)
			{
				parent.Add(this);
			}
		}
		public Element() : this(null)
		{}

		[XmlIgnore]
		[Browsable(false)]
		public bool CanInsertBefore
		{
			// Insertion before an end marker is allowed except for the document's top-level
			// marker; nothing may be inserted before a Pattern or a Document.
			get
			{
				if (this is EndOfChildMarkerElement)
				{
					return !(Parent is Document);
				}
				return !(this is Pattern || this is Document);
			}
		}

		public void InsertBefore(Element target)
		{
			target.Parent.InsertBefore(this, target);
		}

		/// <summary>
		/// デザイナ上から要素を削除します
		/// </summary>
		public void Remove()
		{
			if (Parent == null)
			{
				return;
			}
			Parent.Remove(this);
		}

		public virtual void OnAfterDeserialized()
		{}
		public virtual void OnBeforeSerialize()
		{}

		/// <summary>
		/// この要素が、指定した要素のサブ・ツリーに属しているかどうかを判定します。
		/// </summary>
		/// <param name="parent">判定する親</param>
		public bool IsDescendantOf(Element parent)
		{
			// The walk starts at this element, so an element counts as its own descendant.
			for (Element ele = this; ele != null; ele = ele.Parent)
			{
				if (ele == parent)
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// この要素が、指定された要素のリストのサブ・ツリーに属しているかどうかを判定します
		/// </summary>
		/// <param name="parents">判定する親</param>
		public bool IsDescendantOf(IEnumerable parents)
		{
			foreach (Element ele in parents)
			{
				if (IsDescendantOf(ele))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// この要素の階層を返します。
		/// </summary>
		[XmlIgnore]
		[Browsable(false)]
		public int Level
		{
			get
			{
				int level = 0;
				// Counts ancestors: an element under a pattern under the document has level 2 and
				// a two-space Prefix.
				for (Element parent = Parent; parent != null; parent = parent.Parent)
				{
					level++;
				}
				return level;
			}
		}

		/// <summary>
		/// この要素の階層から判定された、デザイナ用のプレフィックスの文字列です。
		/// </summary>
		[XmlIgnore]
		[Browsable(false)]
		public string Prefix
		{
			get
			{
				return GetPrefix(Level);
			}
		}

		/// <summary>
		/// 指定された階層での表示用のプレフィックスを取得します。
		/// </summary>
		/// <param name="level">判定に使う階層。</param>
		/// <returns>プレフィックスとして使う文字列。</returns>
		public static string GetPrefix(int level)
		{
			return new string(' ', level);
		}

		/// <summary>
		/// この要素を含んでいるパターンを取得します。
		/// </summary>
		[XmlIgnore]
		[Browsable(false)]
		public Pattern Pattern
		{
			get
			{
				return (Pattern)FindParent(typeof(Pattern));
			}
		}

		/// <summary>
		/// この要素を含んでいるドキュメントを取得します
		/// </summary>
		[XmlIgnore]
		[Browsable(false)]
		public Document Document
		{
			get
			{
				return (Document)FindParent(typeof(Document));
			}
		}

		public Element FindParent(Type type)
		{
			// Matches the exact runtime type only, not subclasses, and starts with this element,
			// so Pattern on a Pattern returns itself.
			for (Element ele = this; ele != null; ele = ele.Parent)
			{
				if (ele.GetType() == type)
				{
					return ele;
				}
			}
			return null;
		}

		public static bool IsValidIdentifier(string value)
		{
			return CodeGenerator.IsValidLanguageIndependentIdentifier(value);
		}

		protected bool SetProperty(string name, ref string oldValue, string newValue)
		{
			// Empty strings are stored as null, so setting "" on a null field changes nothing and
			// raises no event; the result reports whether the field changed.
			if (newValue != null && newValue.Length == 0)
			{
				newValue = null;
			}
			if (oldValue == newValue)
			{
				return false;
			}
			oldValue = newValue;
			OnPropertyChanged(name);
			return true;
		}
		protected void SetIdentifierProperty(string name, ref string oldValue, string newValue)
		{
			if (newValue != null && newValue.Length > 0)
			{
				if (!IsValidIdentifier(newValue))
				{
					throw new ArgumentException("名前として不適切な文字が含まれています", name);
				}
			}
			SetProperty(name, ref oldValue, newValue);
		}

		/// <summary>
		/// プロパティの値をセットし、必要ならイベントを発行します
		/// </summary>
		/// <param name="name">変更対象のプロパティ名</param>
		/// <param name="oldValue">セット対象のフィールド</param>
		/// <param name="newValue">セットする値</param>
		protected void SetProperty(string name, ref bool oldValue, bool newValue)
		{
			if (oldValue == newValue)
			{
				return;
			}
			oldValue = newValue;
			OnPropertyChanged(name);
		}

		public void OnPropertyChanged(object sender, string propertyName)
		{
			OnPropertyChanged(sender, new PropertyChangedEventArgs(propertyName));
		}

		protected void OnPropertyChanged(string propertyName)
		{
			OnPropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		protected virtual void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (Parent != null)
			{
				// The event is forwarded with the original sender, so it reaches the ancestors one
				// Parent at a time.
				Parent.OnPropertyChanged(sender, e);
			}
		}

		internal static XmlSerializer CreateSerializer(Type type)
		{
			// The extra types let one serializer handle any of these concrete classes when the
			// declared type is Element.
			Type[] typs = new Type[] {typeof(Pattern), typeof(GroupElement), typeof(StringElement), typeof(AnyCharElement), typeof(AnyOfCharElement), typeof(OrElement), typeof(TestCase)};
			return new XmlSerializer(type, typs);
		}

		internal void Serialize(XmlSerializer serializer, TextWriter writer)
		{
			// The stripping hooks run first; the finally block restores the tree through
			// OnAfterDeserialized even if writing fails.
			OnBeforeSerialize();
			try
			{
				serializer.Serialize(writer, this);
			}
			finally
			{
				OnAfterDeserialized();
			}
		}

		internal static Element Deserialize(XmlSerializer serializer, TextReader reader)
		{
			// Insignificant whitespace is dropped, normalization is off, and the null resolver
			// leaves external entities unresolved.
			XmlTextReader xmlText = new XmlTextReader(reader);
			xmlText.WhitespaceHandling = WhitespaceHandling.None;
			xmlText.Normalization = false;
			xmlText.XmlResolver = null;
			Element ele = (Element)serializer.Deserialize(xmlText);
			// Rebuilds the Parent links and end markers that the XML does not carry.
			ele.OnAfterDeserialized();
			return ele;
		}

		public string GetRegexString(RegexVersion ver)
		{
			StringBuilder buf = new StringBuilder();
			AppendRegex(buf, ver);
			return buf.ToString();
		}

		public virtual void AppendRegex(StringBuilder buf, RegexVersion ver)
		{
			GlueWLib.Register.CheckRegisteredOrTrial();
		}

		public static Element[] MakeRootList(Element[] elements)
		{
			ArrayList eles = new ArrayList();
			// An element is kept only if it has no ancestor among those already kept, so the
			// result depends on order: a child listed before its parent survives alongside it.
			foreach (Element ele in elements)
			{
				if (ele == null || ele.IsDescendantOf(eles))
				{
					continue;
				}
				eles.Add(ele);
			}
			return (Element[])eles.ToArray(typeof(Element));
		}
	}
}
