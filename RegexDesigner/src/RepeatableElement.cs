/*
 * Adds an optional quantifier string that is appended after an element's own regex text. Only
 * elements reporting IsAtom may carry a non-empty Repeat; setting one on any other element throws
 * an exception.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.ComponentModel;
using RegexDesigner.Design;
using System.Drawing.Design;

namespace RegexDesigner
{
	/// <summary>
	/// RepeatableElement の概要の説明です
	/// </summary>
	public abstract class RepeatableElement : Element
	{
		public RepeatableElement(ParentElement parent) : base(parent)
		{
		}
		public RepeatableElement()
		{
		}

		private string _repeat;

		[DescriptionAttribute("くり返しや省略可能を指定します。")]
		[Editor(typeof(RepeatTypeEditor), typeof(UITypeEditor))]
		[XmlAttribute("repeat")]
		public string Repeat
		{
			get
			{
				return _repeat;
			}
			set
			{
				if (_repeat == value)
				{
					return;
				}
				// Null or empty values are always accepted, so a quantifier can be cleared on any
				// element.
				if (value != null && value.Length > 0)
				{
					CheckRepeatable();
				}
				_repeat = value;
				OnPropertyChanged("Repeat");
			}
		}

		[Browsable(false)]
		[XmlIgnore]
		public virtual bool IsAtom
		{
			get
			{
				return false;
			}
		}

		public void CheckRepeatable()
		{
			if (IsAtom)
			{
				return;
			}
			// The field is cleared before throwing, so a rejected element is left with no
			// quantifier.
			_repeat = null;
			throw new ApplicationException("この要素は複数の文字などが含まれているため、くり返しを設定することはできません。\r\n\r\nこの要素を含むグループを作成してから、グループにくり返しを設定してください。");
		}

		public override void AppendRegex(StringBuilder buf, RegexVersion ver)
		{
			if (IsAtom && (Repeat != null && Repeat.Length > 0))
			{
				buf.Append(Repeat);
			}
			base.AppendRegex(buf, ver);
		}

		/// <summary>
		/// この要素の正規表現を取得します。
		/// </summary>
		[DescriptionAttribute("現在の要素の正規表現を表示します。")]
		[XmlIgnore]
		public string Preview
		{
			get
			{
				try
				{
					// Any exception becomes the preview text, so reading Preview does not throw.
					return GetRegexString(RegexVersion.Clr1);
				}
				catch (Exception ex)
				{
					return ex.Message;
				}
			}
		}
	}
}
