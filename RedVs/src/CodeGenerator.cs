using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.VSDesigner.CodeGenerator;
using RegexDesigner;
using Microsoft.Win32;

namespace RedVs
{
	/// <summary>
	/// The code generator class.
	/// </summary>
	[Guid("d2726200-bd59-4d43-8e2d-d1c1b2cae942")]
	public class CodeGenerator : BaseCodeGeneratorWithSite
	{
		// <summary>
		// The description of the custom tool.
		// </summary>
		protected const string Description = 
			"Solveto RegexDesigner code generator for RED";
		// <summary>
		// The name of the custom tool. This value should be also placed in 
		// the .vsdir file in order for the tool to be loaded.
		// </summary>
		protected const string Name = "RegexDesigner";
		// <summary>
		// The category GUIDs for registration.
		// </summary>
		protected static Guid CSharpCategoryGuid = new Guid(0x249009FC, 0xF878, 0x4230,
			0xBE, 0x19, 0x2C, 0xD7, 0x3E, 0xCF, 0x5E, 0xBA);
		// <summary>
		// The category GUIDs for registration.
		// </summary>
		protected static Guid VBCategoryGuid = new Guid(0x8D46F1C5, 0xBA8A, 0x4b46,
			0xB9, 0x2D, 0x9F, 0xE4, 0x89, 0x04, 0x24, 0xEF);

		/// <summary>
		/// Generates the code.
		/// </summary>
		/// <param name="inputFileName">Full path of input file. This can be null.</param>
		/// <param name="inputFileContent">The inputFileContent. Should not be null or empty.</param>
		/// <returns>Generated code.</returns>
		public override byte[] GenerateCode(string inputFileName, string inputFileContent) 
		{
			// References are added before the input is checked, so they are added even when the
			// content is empty.
			AddReferenceDLLToProject(RegexDesigner.Document.DllsToAdd);

			// Verify the current input
			if (inputFileContent == null || inputFileContent.Length == 0) 
			{
				GeneratorErrorCallback(false, 1, "Input file is empty", 0, 0);
				throw new ArgumentException("inputFileContent");
			}
			// Get the Code provider (either CSharp or Visual Basic)
			CodeDomProvider provider = CodeProvider;
			if (provider == null) 
			{
				GeneratorErrorCallback(false, 1, "No code generator", 0, 0);
				throw new Exception("No code generator");
			}
			try
			{
				var doc = Document.LoadString(inputFileContent);
				StreamWriter sw = doc.Generate(provider, FileNameSpace);
				// Flush before reading the base stream, or buffered generated text would be
				// missing from the returned bytes.
				sw.Flush();
				return StreamToBytes(sw.BaseStream);
			}
			catch (Exception e)
			{
				string errorMessage = CreateExceptionMessage(e);
				GeneratorErrorCallback(false, 1, errorMessage, 0, 0);
				// The error is reported to the IDE first, then rethrown so the tool run still
				// fails.
				throw e;
			}
		}
		
		/// <summary>
		/// Registers the tool.
		/// </summary>
		/// <param name="t">The type of the tool to register.</param>
		[ComRegisterFunction]
		public static void RegisterClass(Type t) 
		{
			// Registered under both the C# and VB categories so the tool works in either project
			// type.
			RegisterCustomTool(CSharpCategoryGuid, t);
			RegisterCustomTool(VBCategoryGuid, t);
		}
		
		/// <summary>
		/// Removes info about tool from registry.
		/// </summary>
		/// <param name="t"></param>
		[ComUnregisterFunction]
		public static void UnregisterClass(Type t) 
		{
			UnregisterCustomTool(CSharpCategoryGuid, t);
			UnregisterCustomTool(VBCategoryGuid, t);
		}

		/// <summary>
		/// Gets the subkey name.
		/// </summary>
		/// <param name="categoryGuid">Project category.</param>
		/// <returns>Subkey name.</returns>
		protected static string GetKeyName(Guid categoryGuid) 
		{
			// The path is fixed to the 7.0 hive, so other Visual Studio versions do not see the
			// tool.
			return @"SOFTWARE\Microsoft\VisualStudio\7.0\Generators\{" + 
				categoryGuid.ToString() +"}";
		}
		
		/// <summary>
		/// Registers the custom tool
		/// </summary>
		/// <param name="categoryGuid">The category guid.</param>
		/// <param name="type">The type.</param>
		protected static void RegisterCustomTool(Guid categoryGuid, Type type) 
		{
			// The GUID attribute is required: without it indexing [0] throws. Its value becomes
			// the CLSID, so it must match the COM class Visual Studio creates.
			string clsid = ((GuidAttribute)type.GetCustomAttributes(
				typeof(GuidAttribute), true)[0]).Value;
			RegistryKey hklm = Registry.LocalMachine;
			using (RegistryKey key = hklm.CreateSubKey(GetKeyName(categoryGuid)))
			{
				// Maps the .red extension to the tool name; Name must match the subkey written
				// below.
				using (RegistryKey keyExtension = key.CreateSubKey(".red"))
				{
					keyExtension.SetValue("", Name);
				}
				using (RegistryKey keyCustomTool = key.CreateSubKey(Name))
				{
					keyCustomTool.SetValue("", Description);
					keyCustomTool.SetValue("CLSID", "{" + clsid + "}");
					// Marks the output as design-time source so the IDE compiles the generated
					// file with the project.
					keyCustomTool.SetValue("GeneratesDesignTimeSource", 1);
				}
			}
		}

		/// <summary>
		/// Removes the info about the tool from registry.
		/// </summary>
		/// <param name="categoryGuid">The category unique identifier.</param>
		/// <param name="type">The type.</param>
		protected static void UnregisterCustomTool(Guid categoryGuid, Type type) 
		{
			RegistryKey hklm = Registry.LocalMachine;
			string keyName = GetKeyName(categoryGuid);
			using (RegistryKey key = hklm.OpenSubKey(keyName, true))
			{
				// Unregistering before any registration leaves the key missing; skip silently.
				if (key != null)
				{
					// The false argument makes deleting an absent subkey a no-op, so unregistering
					// twice does not throw.
					key.DeleteSubKey(".red", false);
					key.DeleteSubKey(Name, false);
				}
			}
		}
	}
}
