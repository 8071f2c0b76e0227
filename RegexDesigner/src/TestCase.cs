/*
 * Stores one test input and its expected match result as XML for a Pattern, runs the pattern over
 * the input and compares the produced XML with the expected XML. A result is a matches element
 * with one match element per hit, each holding group elements that have index, length and value
 * attributes. Changes to the name, text or expected result are reported to the owning pattern,
 * which marks its test cases untested. Static helpers turn result nodes into display text and
 * select their span in a TextBox.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using GlueWLib;
using RegexDesigner.Design;

namespace RegexDesigner
{
	public class TestCase
	{
		Pattern		_pattern;
		string		_name;
		string		_text;
		XmlNode		_expected;
		bool		_tested;

		/// <summary>
		/// A non-null pattern gets this test appended to its list.
		/// </summary>
		public TestCase(Pattern pattern)
		{
			this.Pattern = pattern;

			if (pattern != null)
			{
				pattern.TestCases.Add(this);
			}
		}

		public TestCase() : this(null)
		{
		}

		public void OnLoad()
		{
		}

		[XmlIgnore]
		public Pattern Pattern
		{
			get
			{
				return _pattern;
			}
			set
			{
				_pattern = value;
			}
		}

		[XmlAttribute("name")]
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				SetProperty("Name", ref _name, value);
			}
		}

		[XmlAttribute("text")]
		public string Text
		{
			get
			{
				return _text;
			}
			set
			{
				SetProperty("Text", ref _text, value);
			}
		}

		/// <summary>
		/// Empty strings are stored as null, so "" and null count as equal and cause no
		/// notification.
		/// </summary>
		protected void SetProperty(string name, ref string oldValue, string newValue)
		{
			if (newValue != null && newValue.Length == 0)
			{
				newValue = null;
			}
			if (oldValue == newValue)
			{
				return;
			}

			oldValue = newValue;
			if (this.Pattern != null)
			{
				this.Pattern.OnPropertyChanged (this, name);
			}
		}

		[XmlElement("expected")]
		public XmlNode Expected
		{
			get
			{
				return _expected;
			}
			set
			{
				if (_expected == value)
				{
					return;
				}

				_expected = value;
				_tested = false;

				if (this.Pattern != null)
				{
					this.Pattern.OnPropertyChanged(this, "Expected");
				}
			}
		}

		[XmlAttribute("tested")]
		public bool IsTested
		{
			get
			{
				return _tested;
			}
			set
			{
				_tested = value;
			}
		}

		public override string ToString()
		{
			string name = this.Name;
			if (name != null && name.Length > 0)
			{
				name += ": ";
			}

			return name + this.Text;
		}

		public void Remove()
		{
			this.Pattern.Remove(this);
		}

		public bool RunTest()
		{
			XmlNode nodeTest = GetTestResult();

			return this.CompareTestResult(nodeTest);
		}

		public bool CompareTestResult(XmlNode node)
		{
			return CompareTestResult(this.Expected, node);
		}

		public static bool CompareTestResult(XmlNode node1, XmlNode node2)
		{
			if (node1 == null || node2 == null)
			{
				// This comparison uses serialized XML text, so attribute order and whitespace
				// matter. A test with no expected result throws ArgumentNullException.
				throw new ArgumentNullException("node");
			}

			return node1.OuterXml == node2.OuterXml;
		}

		public XmlNode GetTestResult()
		{
			Regex regex = this.Pattern.CreateRegex();
			// The setter stores an empty text as null.
			MatchCollection matches = regex.Matches(this.Text == null ? "" : this.Text);

			XmlDocument doc = new XmlDocument();
			XmlElement matchesElm = doc.CreateElement("matches");
			doc.AppendChild(matchesElm);
			foreach (Match m in matches)
			{
				if (! m.Success) {continue;}

				XmlElement elm = doc.CreateElement("match");
				matchesElm.AppendChild(elm);

				foreach (int id in regex.GetGroupNumbers())
				{
					AppendGroup(elm, id, m.Groups[id]);
				}
				// GetGroupNames also lists unnamed groups as digit strings, so each successful
				// group is written twice: once with a number attribute and once with a name
				// attribute.
				foreach (string id in regex.GetGroupNames())
				{
					AppendGroup(elm, id, m.Groups[id]);
				}
			}

			return matchesElm;
		}

		private void AppendGroup(XmlNode root, object id, Group grp)
		{
			if (! grp.Success)
			{
				return;
			}

			XmlDocument doc = root.OwnerDocument;

			XmlElement node = doc.CreateElement("group");
			string idName = (id is int) ? "number" : "name";
			AppendAttribute(doc, node, idName, id);

			// A repeated group such as (a)+ on "aa" has two captures, written as child capture
			// elements at index 0 and 1. Otherwise the attributes go on the group element itself.
			if (grp.Captures.Count > 1)
			{
				foreach (Capture capture in grp.Captures)
				{
					XmlElement elm = doc.CreateElement("capture");
					SetCaptureAttributes(elm, capture);
					node.AppendChild(elm);
				}
			}
			else
			{
				SetCaptureAttributes(node, grp);
			}
			root.AppendChild(node);
		}

		private void SetCaptureAttributes(XmlNode node, Capture capture)
		{
			XmlDocument doc = node.OwnerDocument;

			this.AppendAttribute(doc, node, "index", capture.Index);
			this.AppendAttribute(doc, node, "length", capture.Length);
			this.AppendAttribute(doc, node, "value", capture.Value);
		}

		private void AppendAttribute(XmlDocument doc, XmlNode node, string name, object value)
		{
			XmlAttribute attr = doc.CreateAttribute(name);
			// Index and length are written as decimal text, and SelectText parses them back with
			// int.Parse.
			attr.Value = value.ToString();
			node.Attributes.Append(attr);
		}

		public static string ToString(XmlNode node)
		{
			if (node.Name == "match")
			{
				return "一致";
			}

			string id = GetAttribute(node, "number");
			string name = GetAttribute(node, "name");
			string index = GetAttribute(node, "index");
			string length = GetAttribute(node, "length");
			string value = GetAttribute(node, "value");

			System.Text.StringBuilder str = new System.Text.StringBuilder();

			if (id != null)
			{
				str.Append("グループ {0}");
			}
			else if (name != null)
			{
				str.Append("グループ名 \"{1}\"");
			}

			if (value != null)
			{
				if (str.Length > 0)
				{
					str.Append(": ");
				}
				// The placeholders index the argument array, so group 1 matching "ab" at 0 gives
				// グループ 1: "ab" (位置 0 長さ 2). A capture element gets only the value part.
				str.Append("\"{4}\" (位置 {2} 長さ {3})");
			}

			return string.Format(str.ToString(), new object[] {id, name, index, length, value});
		}

		private static string GetAttribute(XmlNode node, string name)
		{
			XmlAttribute attr = node.Attributes[name];
			if (attr == null)
			{
				return null;
			}

			return attr.Value;
		}

		public static void SelectText(TextBox text, XmlNode node)
		{
			string strIndex = GetAttribute(node, "index");
			string strLength = GetAttribute(node, "length");

			// Match elements and groups with several captures carry no index or length, so nothing
			// is selected for them.
			if (strIndex == null || strLength == null)
			{
				return;
			}

			text.Select(int.Parse(strIndex), int.Parse(strLength));
		}
	}
}
