/* Fixture.cs -- types that the tests dump from this test assembly
 */
using System;

namespace AsmImporter.Tests.Fixture
{
	public enum Color
	{
		Red,
		Green
	}

	public struct Point
	{
		public int X;
	}

	public interface INamed
	{
	}

	public interface IShape : INamed
	{
	}

	public class Shape
	{
	}

	public class Square : Shape, IShape
	{
		public int[,] Cells;

		public int Side { get; set; }

		public class Inner
		{
		}
	}
}
