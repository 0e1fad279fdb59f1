/*
 * Runs the AsmToCS entry type on this test assembly and checks what it prints or writes. Each test
 * passes command-line style arguments to Run. Run sends Console.Out to a StringWriter while the
 * constructor runs and returns the captured text. The Fixture types give the writer one example of
 * each kind of member, so WriterRules can check exact lines, indentation and type names.
 */
using System;
using System.IO;
using Xunit;
using AsmImporter.Tests.Fixture;

namespace AsmImporter.Tests
{
	/// <summary>
	/// Runs the program as Main does, on this test assembly. All tests that swap Console.Out stay in
	/// this one class, so that they never run in parallel.
	/// </summary>
	public class AsmToCSTests
	{
		// relative to the current folder, as a user in that folder would name it
		private static readonly string m_asmFile =
			Path.GetRelativePath(Directory.GetCurrentDirectory(), typeof(Square).Assembly.Location);

		private static string Run(params string[] args)
		{
			// The old writer is kept so the finally block can restore it even when the constructor
			// throws; without that, later tests would print into a StringWriter nobody reads.
			TextWriter console = Console.Out;
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			try
			{
				new AsmToCS(args);
			}
			finally
			{
				Console.SetOut(console);
			}
			return output.ToString();
		}

		private static string Lines(params string[] lines)
		{
			return string.Join(Environment.NewLine, lines);
		}

		[Fact]
		public void DumpWritesStubsToFile()
		{
			// GetTempFileName creates an empty file, so the output path already exists, and the
			// finally block deletes it whether or not the asserts pass.
			string outputFile = Path.GetTempFileName();
			try
			{
				// Naming an output file sends the stubs there and leaves the console empty.
				Assert.Equal("", Run(m_asmFile, outputFile));
				Assert.Contains("namespace AsmImporter.Tests.Fixture", File.ReadAllText(outputFile));
			}
			finally
			{
				File.Delete(outputFile);
			}
		}

		[Fact]
		public void DumpWritesStubsToConsole()
		{
			Assert.Contains("public class Square: AsmImporter.Tests.Fixture.Shape", Run(m_asmFile));
		}

		[Fact]
		public void VerifyPrintsPass()
		{
			Assert.Equal("PASS", Run("-v", m_asmFile).Trim());
		}

		[Fact]
		public void ErrorPaths()
		{
			// A missing or empty file name prints FAIL before the error, while a wrong argument
			// count prints only the error; the trailing empty entry is the final newline.
			Assert.Equal(Lines("FAIL", "Error: Could not find file: missing.dll", ""), Run("missing.dll"));
			Assert.Equal(Lines("FAIL", "Error: Could not find file: ", ""), Run(""));
			Assert.Equal(Lines("Error: Invalid number of arguments", ""), Run("a.dll", "a.cs", "extra"));
		}

		[Fact]
		public void WriterRules()
		{
			string cs = Run(m_asmFile);

			Assert.Contains(Lines("namespace AsmImporter.Tests.Fixture", "{", "\tpublic enum Color", "\t{",
				"\t\tRed, ", "\t\tGreen, ", "\t}", "}"), cs);
			Assert.Contains(Lines("\tpublic struct Point", "\t{", "\t\tpublic Int32 X;", "\t}"), cs);
			// IShape implies INamed, so only IShape is listed after the base type, both by full name.
			Assert.Contains("\tpublic class Square: AsmImporter.Tests.Fixture.Shape, AsmImporter.Tests.Fixture.IShape" +
				Environment.NewLine, cs);
			Assert.Contains(Lines("\tinternal class Hidden: System.Object", "\t{"), cs);
			// Fields and parameters use short type names such as Int32, while properties and
			// events use full names such as System.Int32.
			Assert.Contains("\t\tpublic Int32[,] Cells;", cs);
			Assert.Contains(Lines("\t\tpublic System.Int32 Side", "\t\t{", "\t\t\tget;", "\t\t\tset;", "\t\t}"), cs);
			Assert.Contains(Lines("\t\tpublic class Inner: System.Object", "\t\t{"), cs);
			// a protected nested class is written inside its parent only
			Assert.Contains("\t\tprotected class ProtInner: System.Object", cs);
			// Contains has already passed, so equal first and last positions mean the class is
			// written exactly once.
			Assert.Equal(cs.IndexOf("class ProtInner"), cs.LastIndexOf("class ProtInner"));
			Assert.Contains(Lines("\t\tprotected enum Mode", "\t\t{", "\t\t\tA, ", "\t\t}"), cs);
			Assert.Contains(Lines("\t\tpublic struct Pair", "\t\t{", "\t\t\tpublic Int32 L;", "\t\t}"), cs);
			Assert.Contains("\t\tpublic Boolean TryGet(String key, out Int32 value)", cs);
			Assert.Contains("\t\tpublic Void Swap(ref Int32 other)", cs);
			Assert.Contains("\t\tpublic override Void Draw()", cs);
			Assert.Contains("\t\tpublic Void Grow()", cs);
			Assert.Contains("\t\tstatic Square()", cs);
			Assert.DoesNotContain("private Square()", cs);
			Assert.Contains("\t\tprotected System.Int32 Prot" + Environment.NewLine, cs);
			Assert.Contains(Lines("\t\tprotected event System.EventHandler Changed", "\t\t{", "\t\t\tadd{}", "\t\t\tremove{}",
				"\t\t}"), cs);
			Assert.DoesNotContain("add_Changed", cs);
		}

		[Fact]
		public void CloseBlockBelowLevelZeroThrows()
		{
			// A new CSWriter starts at level zero, so closing a block there throws.
			Assert.Throws<ArgumentOutOfRangeException>(() => new CSWriter().CloseBlock());
		}
	}
}
