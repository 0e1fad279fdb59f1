/* AsmToCS.cs -- converts arbitrary CIL assemblies to .NET assembly stub classes
 */
using System;
using System.IO;
using System.Reflection;

namespace AsmImporter
{
	/// <summary>
	/// Entry point and driver: parses the arguments, then either checks that an assembly loads or
	/// writes C# stubs for its types.
	/// </summary>
	public class AsmToCS
	{
		/// <summary>
		/// Set by DumpToCS before Dump reads it.
		/// </summary>
		private Assembly m_asm;
		private CSWriter m_csWriter;	// a string writer that understands indenting
		
		[STAThread]
		static void Main(string[] args)
		{
			new AsmToCS(args);
		}
		
		/// <summary>
		/// Arguments are read in order: the first non-flag is the assembly path, the second is the
		/// output path, and a third stops with an error. Any flag whose second letter is v, in
		/// either case, selects verification.
		/// </summary>
		public AsmToCS(string[] args)
		{
			string asmFile = "";
			string outputFile = "";
			bool verifyAssembly = false;

			foreach (string arg in args)
			{
				string thisFlag = arg.ToLower();
				if (thisFlag.StartsWith('-'))
				{
					if ((thisFlag.Length >= 2 && thisFlag[1] == 'v'))
					{
						verifyAssembly = true; // don't perform Importer operation
					}
					else
					{
						// invalid command option; skip it
					}
				}
				else if (asmFile == string.Empty)
				{
					asmFile = arg;
				}
				else if (outputFile == string.Empty)
				{
					outputFile = arg;
				}
				else
				{
					Console.Out.WriteLine("Error: Invalid number of arguments");
					return;
				}
			}

			// Verification replaces conversion, so no writer is created and no output file is
			// opened.
			if (verifyAssembly)
			{
				VerifyAsm(asmFile);
				return;
			}
			
			m_csWriter = new CSWriter();

			// dump file 
			if (outputFile != string.Empty)
			{
				// File.CreateText creates or overwrites the output file.
				using (StreamWriter outputStream = File.CreateText(outputFile))
				{
					DumpToCS(asmFile, outputStream);
				}
			}
			else
			{
				DumpToCS(asmFile, Console.Out);
			}
		}

		public bool VerifyAsm(string asmFilename)
		{
			try
			{
				Assembly.LoadFile(Path.GetFullPath(asmFilename));
				Console.Out.WriteLine("PASS");
				return true;
			}
			catch (Exception e)
			{
				Console.Out.WriteLine("FAIL\nError: " + e.Message);
				return false;
			}
		}

		/// <summary>
		/// Returns false when the file is missing or loading or saving throws. Errors inside Dump
		/// are caught there, so text written before them is still saved.
		/// </summary>
		public bool DumpToCS(string asmFile, TextWriter outputStream)
		{
			if (!File.Exists(asmFile))
			{
				Console.Out.WriteLine("FAIL\nError: Could not find file: " + asmFile);
				return false;
			}

			try
			{
				m_asm = Assembly.LoadFile(Path.GetFullPath(asmFile));
				Dump();			
				Save(outputStream);
			}
			catch (Exception e)
			{
				Console.Out.WriteLine(e.ToString());
				return false;
			}
			return true;
		}

		/// <summary>
		/// Closes whatever writer it is given once the buffered text is written.
		/// </summary>
		private void Save(TextWriter outputStream)
		{
			outputStream.Write(m_csWriter.ToString());
			outputStream.Close();
		}
		
		private void Dump()
		{
			try
			{
				foreach (Type type in m_asm.GetTypes())
				{
					// Nested types are skipped here because WriteClass writes them inside their
					// declaring type.
					if ((type.IsClass || type.IsInterface || type.IsEnum || type.IsValueType) &&
						!type.IsNested)
					{
						m_csWriter.WriteClass(type);
					}
				}
			}
			catch (Exception e)
			{
				Console.Out.WriteLine("FAIL: Unable to convert assembly.  Error: " + e.ToString());
			}
		}
	}
}
