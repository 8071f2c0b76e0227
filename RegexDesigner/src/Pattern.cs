/*
 * Holds one named regular expression with its element tree, its RegexOptions and its test cases.
 * From the same Clr1 pattern string it produces a Regex object, a CodeDOM class deriving from
 * Regex, or a RegexCompilationInfo. Any property change that reaches OnPropertyChanged marks every
 * test case untested. After XML loading, OnAfterDeserialized links each test back to this pattern,
 * because TestCase.Pattern is not serialized.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Collections;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using System.CodeDom;
using RegexDesigner.Design;

namespace RegexDesigner
{
	public class Pattern : ParentElement
	{
		private string			_name;
		private RegexOptions	_options;
		private string			_summary;
		private ArrayList		_tests = new ArrayList();	// テストケース全部。

		public Pattern(Document doc, string name) : base(doc)
		{
			_name = name;
			_options = RegexOptions.None;
		}

		public Pattern() : this(null, null)
		{
		}

		public override string ToString()
		{
			return this.Prefix + "パターン : " + _name;
		}

		public override void OnAfterDeserialized()
		{
			base.OnAfterDeserialized ();

			foreach (TestCase test in this.TestCases)
			{
				test.Pattern = this;
				test.OnLoad();
			}
		}

		/// <summary>
		/// 名前
		/// </summary>
		[XmlAttribute("name"), Description("名前を指定します。コードを生成したときには、クラス名として使用されます。")]
		public string Name
		{
			get {return _name;}
			set {SetIdentifierProperty("Name", ref _name, value);}
		}

		/// <summary>
		/// String form of RegexOptions for XML and the property grid. Enum.Parse accepts
		/// comma-separated flag names such as "IgnoreCase, Multiline" and throws on an unknown
		/// name.
		/// </summary>
		[XmlAttribute("options"), Description("正規表現のオプションを指定します。"), Editor(typeof(OptionTypeEditor), typeof(UITypeEditor))]
		public string Options
		{
			get
			{
				return _options.ToString();
			}
			set
			{
				RegexOptions = (RegexOptions)Enum.Parse(typeof(RegexOptions), value);
			}
		}

		[XmlElement("summary"), Description("このパターンの説明です。コードを生成すると、ドキュメント コメントの <summary> として挿入されます。")]
		public string Summary
		{
			get {return _summary;}
			set {SetProperty("Summary", ref _summary, value);}
		}

		[XmlIgnore, Browsable(false)]
		public RegexOptions RegexOptions
		{
			get
			{
				return _options;
			}
			set
			{
				if (_options != value)
				{
					_options = value;

					// The notification uses "Options", the name of the serialized and browsable
					// property.
					OnPropertyChanged("Options");
				}
			}
		}

		/// <summary>
		/// The Regex constructor throws ArgumentException if the built pattern string is not valid.
		/// </summary>
		public Regex CreateRegex()
		{
			return new Regex(GetRegexString(RegexVersion.Clr1), _options);
		}

		[XmlArray("testcases"), XmlArrayItem(ElementName="testcase", Type=typeof(TestCase)), Browsable(false)]
		public ArrayList TestCases
		{
			get {return _tests;}
		}

		public void Remove(TestCase test)
		{
			TestCases.Remove(test);
			OnPropertyChanged ("TestCases");
		}

		/// <summary>
		/// どれか一つのプロパティが変更されたのを受け取る。
		/// すべてのテスト ケースを「テスト未了」に設定します。
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			foreach (TestCase test in this.TestCases)
			{
				test.IsTested = false;
			}

			base.OnPropertyChanged (sender, e);
		}

		/// <summary>
		/// Produces a class named after Name whose public constructor passes the pattern string,
		/// plus the options when any are set, to the Regex base constructor. The summary becomes
		/// its documentation comment.
		/// </summary>
		public CodeTypeDeclaration CreateClass()
		{
			CodeTypeDeclaration type = new CodeTypeDeclaration(this.Name);
			type.BaseTypes.Add(typeof(Regex));

			CodeConstructor ctor = new CodeConstructor();
			ctor.Attributes = MemberAttributes.Public;
			ctor.BaseConstructorArgs.AddRange(CreateRegexConstructorArgs());
			type.Members.Add(ctor);
			
			AddComments(type);

			return type;
		}

		private void AddComments(CodeTypeMember type)
		{
			if (_summary != null && _summary.Length > 0)
			{
				type.Comments.Add(new CodeCommentStatement("<summary>", true));
				type.Comments.Add(new CodeCommentStatement(_summary, true));
				type.Comments.Add(new CodeCommentStatement("</summary>", true));
			}
		}

		private CodeExpression[] CreateRegexConstructorArgs()
		{
			CodeExpression[] expressions;
			RegexOptions options = this.RegexOptions;
			// With no options only the pattern argument is passed. Otherwise the OR expression
			// goes second, as in base("a+", RegexOptions.IgnoreCase).
			if (options == RegexOptions.None)
			{
				expressions = new CodeExpression[1];
			}
			else
			{
				expressions = new CodeExpression[2];
				expressions[1] = CreateCodeExpression(options);
			}
			expressions[0] = new CodePrimitiveExpression(GetRegexString(RegexVersion.Clr1));

			return expressions;
		}

		/// <summary>
		/// Builds a left-nested OR of the set flags in enum declaration order. For example,
		/// IgnoreCase plus Multiline gives RegexOptions.IgnoreCase | RegexOptions.Multiline; the
		/// method returns null when no flag is set.
		/// </summary>
		private static CodeExpression CreateCodeExpression(RegexOptions options)
		{
			CodeExpression expr = null;

			foreach (string name in Enum.GetNames(typeof(RegexOptions)))
			{
				RegexOptions this_option = (RegexOptions)Enum.Parse(typeof(RegexOptions), name);
				if (this_option == RegexOptions.None)
				{
					continue;
				}
				if ((options & this_option) != 0)
				{
					CodeFieldReferenceExpression field_expr = new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(typeof(RegexOptions)), name);
					if (expr != null)
					{
						expr = new CodeBinaryOperatorExpression(expr, CodeBinaryOperatorType.BitwiseOr, field_expr);
					}
					else
					{
						expr = field_expr;
					}
				}
			}

			return expr;
		}

		/// <summary>
		/// Describes a public regex class called Name in the given namespace, for use with
		/// Regex.CompileToAssembly.
		/// </summary>
		public RegexCompilationInfo CreateRegexCompilationInfo(string namespaceName)
		{
			return new RegexCompilationInfo(this.GetRegexString(RegexVersion.Clr1), this.RegexOptions, this.Name, namespaceName, true);
		}
	}
}
