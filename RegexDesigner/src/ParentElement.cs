/*
 * Holds an ordered list of child elements and builds its regex by concatenating theirs. At runtime
 * the list ends with an EndOfChildMarkerElement that serves as an insertion point. Add keeps new
 * children before it, serialization removes the markers and deserialization restores them. The
 * XmlArrayItem attributes give each child class its own element name inside "children".
 */
using System;
using System.Collections;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Text;

namespace RegexDesigner
{
	/// <summary>
	/// ParentElement の概要の説明です
	/// </summary>
	public abstract class ParentElement : RepeatableElement
	{
		public ParentElement(ParentElement parent) : base(parent)
		{
		}
		public ParentElement() : this(null)
		{}

		[Browsable(false)]
		[XmlArrayItem(typeof(StringElement), ElementName="string")]
		[XmlArrayItem(typeof(AnyCharElement), ElementName="any")]
		[XmlArrayItem(typeof(AnyOfCharElement), ElementName="character")]
		[XmlArrayItem(typeof(OrElement), ElementName="or")]
		[XmlArrayItem(typeof(GroupElement), ElementName="group")]
		[XmlArrayItem(typeof(Pattern), ElementName="pattern")]
		[XmlArray("children", IsNullable=true)]
		public ArrayList Children
		{
			get
			{
				return _children;
			}
		}

		[Browsable(false)]
		[XmlIgnore]
		public Element LastChild
		{
			get
			{
				ArrayList children = Children;
				if (children == null)
				{
					return null;
				}
				int count = children.Count;
				return count == 0 ? null : (Element)children[count - 1];
			}
		}

		private ArrayList _children = new ArrayList();

		protected void EnsureEndOfChildMarker()
		{
			if (!(LastChild is EndOfChildMarkerElement))
			{
				// The marker's constructor calls Add, which appends the marker at the end because
				// no marker is last yet.
				new EndOfChildMarkerElement(this);
			}
		}

		public override void OnAfterDeserialized()
		{
			base.OnAfterDeserialized();
			ArrayList children = Children;
			if (children == null)
			{
				return;
			}
			// The marker is added first so it ends up last; the loop then sets Parent on every
			// child and recurses into nested lists.
			EnsureEndOfChildMarker();
			foreach (Element child in children)
			{
				child.Parent = this;
				child.OnAfterDeserialized();
			}
		}

		public override void OnBeforeSerialize()
		{
			base.OnBeforeSerialize();
			Element last = LastChild;
			if (last != null && last is EndOfChildMarkerElement)
			{
				last.Remove();
			}
			// Iterates over a copy because removing markers changes the list; markers anywhere in
			// the list are removed, not just the last one.
			foreach (Element child in Children.ToArray(typeof(Element)))
			{
				if (child is EndOfChildMarkerElement)
				{
					child.Remove();
					continue;
				}
				child.OnBeforeSerialize();
			}
		}

		public void Add(Element child)
		{
			ArrayList children = Children;
			if (children == null)
			{
				throw new InvalidOperationException();
			}
			int count = children.Count;
			if (count > 0 && children[count - 1] is EndOfChildMarkerElement) {
				children.Insert(count - 1, child);
			} else {
				children.Add(child);
			}
			child.Parent = this;
			// Calling this hook on an added child restores its subtree's Parent links and markers,
			// which a freshly deserialized or pasted element needs.
			child.OnAfterDeserialized();
			OnPropertyChanged("Children");
		}

		/// <summary>
		/// 指定した場所の前に要素を挿入します。
		/// </summary>
		/// <param name="child">挿入する子要素。</param>
		/// <param name="before">指定した要素の前。</param>
		public void InsertBefore(Element child, Element before)
		{
			ArrayList children = Children;
			if (children == null)
			{
				throw new InvalidOperationException();
			}
			// before must be a child; otherwise IndexOf returns -1 and ArrayList.Insert throws.
			int pos = children.IndexOf(before);
			children.Insert(pos, child);
			child.Parent = this;
			child.OnAfterDeserialized();
			OnPropertyChanged("Children");
		}

		public void Remove(Element target)
		{
			Children.Remove(target);
			OnPropertyChanged("Children");
		}

		public override void AppendRegex(StringBuilder buf, RegexVersion ver)
		{
			foreach (Element child in Children)
			{
				child.AppendRegex(buf, ver);
			}
			// The postfix hook runs after all children and before any quantifier from the base
			// class.
			AppendRegexPostfix(buf, ver);
			base.AppendRegex(buf, ver);
		}

		protected virtual void AppendRegexPostfix(StringBuilder buf, RegexVersion ver)
		{
		}
	}
}
