// Example host for the custom tool: it does what Visual Studio does for a .red file in a project,
// and no more. Usage: mono RedVsHost.exe file.red Namespace cs|vb
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Text;
using Microsoft.CSharp;
using Microsoft.VisualBasic;

namespace RedVsHost
{
	class Program
	{
		static int Main(string[] args)
		{
			if (args.Length != 3)
			{
				Console.Error.WriteLine("usage: RedVsHost file.red Namespace cs|vb");
				return 2;
			}
			CodeDomProvider language = args[2] == "vb" ? (CodeDomProvider)new VBCodeProvider() : new CSharpCodeProvider();
			RedVs.CodeGenerator tool = new RedVs.CodeGenerator();
			int ret = 0;
			try
			{
				byte[] code = tool.Generate(Path.GetFullPath(args[0]), File.ReadAllText(args[0], Encoding.UTF8), args[1], language);
				using (Stream stdout = Console.OpenStandardOutput())
				{
					stdout.Write(code, 0, code.Length);
				}
			}
			catch (Exception)
			{
				ret = 1;
			}
			foreach (string reference in tool.References) Console.Error.WriteLine("reference: " + reference);
			foreach (string error in tool.Errors) Console.Error.WriteLine(error);
			return ret;
		}
	}
}
