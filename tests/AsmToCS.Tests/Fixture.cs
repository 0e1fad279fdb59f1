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

	/// <summary>
	/// IShape derives from INamed, so the writer lists only IShape among Square's bases.
	/// </summary>
	public interface IShape : INamed
	{
		void Grow();
	}

	public class Shape
	{
		public virtual void Draw()
		{
		}
	}

	public class Square : Shape, IShape
	{
		public int[,] Cells;

		/// <summary>
		/// The static constructor is written as "static Square()" with no access modifier.
		/// </summary>
		static Square()
		{
		}

		public int Side { get; set; }

		protected int Prot { get; set; }

		/// <summary>
		/// The writer turns these explicit accessors into one event block with empty add and remove
		/// bodies.
		/// </summary>
		protected event EventHandler Changed
		{
			add { }
			remove { }
		}

		public bool TryGet(string key, out int value)
		{
			value = 0;
			return false;
		}

		public void Swap(ref int other)
		{
		}

		public override void Draw()
		{
		}

		public void Grow()
		{
		}

		public class Inner
		{
		}

		protected class ProtInner
		{
		}

		protected enum Mode
		{
			A
		}

		public struct Pair
		{
			public int L;
		}
	}

	internal class Hidden
	{
	}
}
