// Stand-in for the custom-tool base class of Visual Studio's Microsoft.VSDesigner.dll, which
// cannot be had: only what RedVs.CodeGenerator uses, plus the one call that the host makes.
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.IO;

namespace Microsoft.VSDesigner.CodeGenerator
{
	public abstract class BaseCodeGeneratorWithSite
	{
		private string _inputFilePath;
		private string _fileNameSpace;
		private CodeDomProvider _codeProvider;

		/// <summary>References that the tool asked the host to add to the project.</summary>
		public readonly ArrayList References = new ArrayList();

		/// <summary>Errors and warnings that the tool reported to the host.</summary>
		public readonly ArrayList Errors = new ArrayList();

		/// <summary>
		/// The host's call: the input file and its content, the project's default namespace and
		/// the project's language in; the generated file's bytes out.
		/// </summary>
		public byte[] Generate(string inputFilePath, string inputFileContent, string defaultNamespace, CodeDomProvider projectLanguage)
		{
			_inputFilePath = inputFilePath;
			_fileNameSpace = defaultNamespace;
			_codeProvider = projectLanguage;
			return GenerateCode(inputFilePath, inputFileContent);
		}

		public abstract byte[] GenerateCode(string inputFileName, string inputFileContent);

		protected string FileNameSpace
		{
			get { return _fileNameSpace; }
		}

		protected CodeDomProvider CodeProvider
		{
			get { return _codeProvider; }
		}

		protected void AddReferenceDLLToProject(string[] references)
		{
			References.AddRange(references);
		}

		protected void GeneratorErrorCallback(bool warning, int level, string message, int line, int column)
		{
			Errors.Add(string.Format("{0}({1},{2}): {3}: {4}", _inputFilePath, line, column, warning ? "warning" : "error", message));
		}

		/// <summary>Reads the whole stream from its start.</summary>
		protected byte[] StreamToBytes(Stream stream)
		{
			stream.Seek(0, SeekOrigin.Begin);
			byte[] bytes = new byte[stream.Length];
			int read = 0;
			while (read < bytes.Length)
			{
				read += stream.Read(bytes, read, bytes.Length - read);
			}
			return bytes;
		}

		protected string CreateExceptionMessage(Exception e)
		{
			string message = e.Message;
			for (Exception inner = e.InnerException; inner != null; inner = inner.InnerException)
			{
				message += " " + inner.Message;
			}
			return message;
		}
	}
}
