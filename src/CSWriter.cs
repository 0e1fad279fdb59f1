/*
 * Builds C# stub source from reflection data in an in-memory string buffer. WriteClass is the
 * entry point: it opens a namespace block when one is needed, writes the type header with its base
 * type and directly declared interfaces, sends each declared member to a matching Write...Decl
 * method, then recurses into nested types. Every line goes through the WriteLine override, which
 * prefixes one tab per indent level, so OpenBlock and CloseBlock must be called in pairs to keep
 * the level balanced. Member bodies are left empty.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections;

namespace AsmImporter
{
	public class CSWriter : StringWriter
	{
		/// <summary>
		/// A type, field, method or named constructor whose name contains any of these characters
		/// is left out. Examples are a generic name with a backquote such as List`1, or a name with
		/// angle brackets.
		/// </summary>
		public static char[] INVALID_CS_CHARS = "()[]{}\\|*&@!$#'\"=/-^~:;?<>,.`".ToCharArray();
		/// <summary>
		/// Number of tabs WriteLine prefixes; it is changed only through nIndent.
		/// </summary>
		private int indentLevel;

		public CSWriter()
		{
			indentLevel = 0;
		}

		/// <summary>
		/// Only this overload indents, so text written through other Write overloads gets no tabs.
		/// Example: at level 2, "int x;" is written as two tabs followed by "int x;".
		/// </summary>
		public override void WriteLine(string text)
		{
			for (int ii = 0; ii < indentLevel; ii++)
			{
				text = "\t" + text;
			}
			base.WriteLine(text);
		}

		/// <summary>
		/// Because negatives are rejected, a CloseBlock at level zero throws
		/// ArgumentOutOfRangeException instead of going below zero.
		/// </summary>
		public int nIndent
		{
			set
			{
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException("nIndent", value, "Error: index out of range");
				}
				indentLevel = value;
			}
			get
			{
				return indentLevel;
			}
		}

		/// <summary>
		/// The brace is written at the current level and only the body goes one level deeper.
		/// CloseBlock decrements first, so its brace lines up with this one.
		/// </summary>
		public void OpenBlock()
		{
			this.WriteLine("{");
			nIndent++;
		}

		public void CloseBlock()
		{
			nIndent--;
			this.WriteLine("}");
		}
		
		/// <summary>
		/// Returns false and writes nothing for null or for a name with invalid characters;
		/// otherwise it writes the whole type, nested types included, and returns true.
		/// </summary>
		public bool WriteClass(Type type)
		{
			if (type == null)
			{
				return false;
			}

			string typeName = type.Name;
						
			if (typeName.IndexOfAny(INVALID_CS_CHARS) >= 0)
			{
				return false;
			}

			// Nested types are written inside their parent's block, so they never get a namespace
			// block of their own.
			bool nested = type.IsNestedPublic || type.IsNestedPrivate || type.IsNestedAssembly || 
				type.IsNestedFamily || type.IsNestedFamORAssem || type.IsNestedFamANDAssem;

			string nspace = type.Namespace;
			
			// An empty namespace, or one wrapped in angle brackets, gets no block. The same test
			// at the end decides whether to close the block, which keeps the braces balanced.
			if (!nested && nspace != string.Empty )
			{
				if (type.Namespace != null && 
					!(type.Namespace.StartsWith("<") && type.Namespace.EndsWith(">")))
				{
					this.WriteLine("namespace " + nspace);
					this.OpenBlock();
				}
			}

			string decl;
			decl = GetVisibility(type);
			if (type.IsEnum)
			{
				decl += "enum ";
			}
			else if (type.IsValueType)
			{
				decl += "struct ";
			}
			else if (type.IsInterface)
			{
				decl += "interface ";
			}
			else
			{
				// sealed is checked first, so a type that is both sealed and abstract is written
				// as sealed.
				if (type.IsSealed)
					decl += "sealed ";
				else if (type.IsAbstract)
					decl += "abstract ";

				decl += "class ";
			}
			decl += typeName;

			Type[] interfaces = GetDeclaredInterfaces(type);

			bool firstInterface;
			if (!type.IsEnum)
			{
				firstInterface = true;
				// Value types list no base type, and enums skip the whole list. Interfaces have a
				// null BaseType, so their list starts directly with interfaces. Example: class Foo
				// deriving from Ns.Base and declaring IDisposable gives "public class Foo:
				// Ns.Base, System.IDisposable".
				if (!type.IsValueType && type.BaseType != null && type.BaseType.Name != string.Empty)
				{
					decl += ": " + SafeFullTypeName(type.BaseType);
					firstInterface = false;
				}
				else if (interfaces.Length > 0)
				{
					decl += ": ";
				}

				foreach (Type iface in interfaces)
				{
					if (firstInterface)
					{
						decl += SafeFullTypeName(iface);
					}
					else
					{
						decl += ", " + SafeFullTypeName(iface);
					}

					firstInterface = false;
				}
			}

			this.WriteLine(decl);

			this.OpenBlock(); // class body
	
			// declared public and non-public, static/instance members
			BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

			// get an approximation of a set-difference from GetMembers and GetProperties...
			ArrayList members = new ArrayList(type.GetMembers(flags));
			// Removal happens on this copy so the list being enumerated is never modified;
			// whatever remains is what gets written.
			ArrayList skipMemberList = (ArrayList)members.Clone();
			// explicitly remove all members corresponding to properties and events
			foreach (MemberInfo mi in members)
			{
				if (mi.MemberType == MemberTypes.Property)
				{
					PropertyInfo pi = (PropertyInfo)mi;
					// ArrayList.Remove ignores values it does not hold, so an accessor the
					// property lacks needs no check.
					skipMemberList.Remove(pi.GetSetMethod(true));
					skipMemberList.Remove(pi.GetSetMethod(false));
					skipMemberList.Remove(pi.GetGetMethod(true));
					skipMemberList.Remove(pi.GetGetMethod(false));
				}
				else if (mi.MemberType == MemberTypes.Event)
				{
					EventInfo ei = (EventInfo)mi;
					// Event accessors likewise appear only as add/remove inside the event.
					skipMemberList.Remove(ei.GetAddMethod(true));
					skipMemberList.Remove(ei.GetRemoveMethod(true));
					skipMemberList.Remove(ei.GetRaiseMethod(true));
				}
			}

			foreach (MemberInfo mi in skipMemberList)
			{
				// The member lists come from DeclaredOnly lookups, so this test mainly guards
				// against anything reported for another type.
				if (mi.DeclaringType == type) // inherited members will be written by superclass
				{
					switch (mi.MemberType)
					{
						case MemberTypes.Constructor:
							this.WriteConstructorDecl((ConstructorInfo)mi, type);
							break;
						case MemberTypes.Event:
							this.WriteEventDecl((EventInfo)mi);
							break;
						case MemberTypes.Field:
						// Enum values are written as bare names; WriteEnumFieldDecl drops the
						// enum's non-literal instance field.
						if (type.IsEnum)
							this.WriteEnumFieldDecl((FieldInfo)mi);
						else
							this.WriteFieldDecl((FieldInfo)mi);
							break;
						case MemberTypes.Method:
							this.WriteMethodDecl((MethodInfo)mi);
							break;
						case MemberTypes.Property:
							this.WritePropertyDecl((PropertyInfo)mi);
							break;
						default:
							break;
					}
				}
			}
			
			// write nested classes
			BindingFlags nestedFlags = BindingFlags.Static | BindingFlags.Public;
			// The public nested types are written first and the non-public ones after, each
			// recursively inside this body and one level deeper.
			Type[] nestedClasses = type.GetNestedTypes(nestedFlags);
			foreach(Type nestedClass in nestedClasses)
			{
				if (nestedClass.IsClass || nestedClass.IsInterface || nestedClass.IsEnum || nestedClass.IsValueType)
				{
					this.WriteClass(nestedClass);
				}
			}

			nestedClasses = type.GetNestedTypes(BindingFlags.Static | BindingFlags.NonPublic);
			foreach(Type nestedClass in nestedClasses)
			{
				if (nestedClass.IsClass || nestedClass.IsInterface || nestedClass.IsEnum || nestedClass.IsValueType)
				{
					this.WriteClass(nestedClass);
				}
			}

			this.CloseBlock(); // class body
			
			if (!nested && nspace != string.Empty )
			{
				if (type.Namespace != null && 
					!(type.Namespace.StartsWith("<") && type.Namespace.EndsWith(">")))
				{
					this.CloseBlock(); // compilation unit
				}
			}

			return true;
		}

		public void WriteFieldDecl(FieldInfo fi)
		{
			if (fi.Name.IndexOfAny(INVALID_CS_CHARS) >= 0)
			{
				return;
			}

			string staticstr = (fi.IsStatic) ? "static " : string.Empty;
			this.WriteLine(GetVisibility(fi) + staticstr + SafeTypeName(fi.FieldType) + " " + fi.Name + ";");
		}

		public void WriteEnumFieldDecl(FieldInfo fi)
		{
			if (fi.Name.IndexOfAny(INVALID_CS_CHARS) >= 0)
			{
				return;
			}
			
			// Only literal static fields become enum members, each followed by a comma; their
			// numeric values are not written.
			if (!fi.IsSpecialName && fi.IsLiteral && fi.IsStatic)
			{
				this.WriteLine(fi.Name + ", ");
			}
		}


		public void WriteMethodDecl(MethodInfo mi)
		{
			if (mi.Name.IndexOfAny(INVALID_CS_CHARS) >= 0)
			{
				return;
			}

			// When several modifiers apply, they are written in the order static, sealed, override or
			// virtual, abstract. A virtual method that reuses its base's slot overrides it; a final one
			// with a new slot implements an interface and is written without sealed or virtual.
			string decl = "";

			string abstractstr	= (mi.IsAbstract) ? "abstract " : string.Empty;
			string staticstr	= (mi.IsStatic)	? "static " : string.Empty;
			bool overrides		= mi.IsVirtual && (mi.Attributes & MethodAttributes.NewSlot) == 0;
			string sealedstr	= (mi.IsFinal && overrides)	? "sealed " : string.Empty;

			
			// Example: a virtual final method without NewSlot gives "sealed override ", and a
			// virtual final method with NewSlot gives neither keyword.
			string virtualstr = (overrides) ? "override " : (mi.IsVirtual && !mi.IsFinal) ? "virtual " : string.Empty;

			decl = GetVisibility(mi) + staticstr + sealedstr + virtualstr + abstractstr;

			decl += SafeTypeName(mi.ReturnType) + " " + mi.Name;
			decl += "(" + WriteParameters(mi.GetParameters()) + ")";

			// The signature is followed by an empty brace block as the body.
			this.WriteLine(decl);
			this.OpenBlock();
			this.CloseBlock();
		}

		public void WritePropertyDecl(PropertyInfo pi)
		{
			string decl;
			try
			{
				// Any exception while reading the visibility or the type name leaves the property
				// out. The accessors are then written as get; and set; according to what the
				// property allows, without their own modifiers.
				decl = GetVisibility(pi) + SafeFullTypeName(pi.PropertyType) + " " + pi.Name;
			}
			catch (Exception)
			{
				return;
			}

			this.WriteLine(decl);
			this.OpenBlock();

			if (pi.CanRead)
			{
				this.WriteLine("get;");
			}

			if (pi.CanWrite)
			{
				this.WriteLine("set;");
			}

			this.CloseBlock();
		}

		public void WriteEventDecl(EventInfo ei)
		{
			// Each accessor the event has is written as an empty block; visibility comes from the
			// first accessor found.
			string decl = GetVisibility(ei) + "event "  +  SafeFullTypeName(ei.EventHandlerType) + " " + ei.Name;
			this.WriteLine(decl);
			this.OpenBlock();
			if (ei.GetAddMethod(true) != null)
				this.WriteLine("add{}");
			if (ei.GetRemoveMethod(true) != null)
				this.WriteLine("remove{}");
			if (ei.GetRaiseMethod(true) != null)
				this.WriteLine("raise{}");
			this.CloseBlock();
		}

		public void WriteConstructorDecl(ConstructorInfo ci, Type type)
		{
			string name;

			// The runtime names .ctor and .cctor are written with the type's own name. A static
			// constructor gets static and no access modifier.
			if (ci.Name == ".ctor" || ci.Name == ".cctor")
			{
				name = SafeTypeName(type);
			}
			else
			{
				if (ci.Name.IndexOfAny(INVALID_CS_CHARS) >= 0)
				{
					return;
				}

				name = ci.Name;
			}

			ParameterInfo[] paramList = ci.GetParameters();

			string ctor;
			ctor = (ci.IsStatic ? "static " : GetVisibility(ci)) + name + "(" + WriteParameters(paramList) + ")";

			this.WriteLine(ctor);
			this.OpenBlock();
			this.CloseBlock();
		}

		/// <summary>
		/// Builds a comma-separated list in declaration order. Example: an int a and a ref string b
		/// give "Int32 a, ref String b"; no parameters give an empty string.
		/// </summary>
		private string WriteParameters(ParameterInfo[] paramList)
		{
			string plist = "";
			string comma = "";
			foreach (ParameterInfo pi in paramList)
			{
				string paramType = SafeTypeName(pi.ParameterType);
				string paramName = pi.Name;
	
				// ByRef parameters are written as out where the parameter is out, else as ref.
				if (pi.ParameterType.IsByRef)
				{
					paramType = (pi.IsOut ? "out " : "ref ") + paramType;
				}

				plist += comma + paramType + " " + paramName;
				comma = ", ";
			}

			return plist;
		}

		/// <summary>
		/// Renames CIL keywords as their counterpart CS keywords
		/// </summary>
		/// <param name="type">The CIL type to clean</param>
		/// <returns>The CS type corresponding to the given type</returns>
		private static string SafeTypeName(string type)
		{
			// Reflection separates nested type names with +, so Outer+Inner becomes Outer.Inner.
			// The longer unsigned phrases are replaced before the bare word so that "unsigned int"
			// does not turn into "uint int".
			type = type.Replace("+", ".");

			type = type.Replace("unsigned short", "ushort");
			type = type.Replace("unsigned int", "uint");
			type = type.Replace("unsigned long", "ulong");
			type = type.Replace("unsigned", "uint");

			return type;
		}

		private static string SafeTypeName(Type type)
		{
			string name = SafeTypeName(type.Name);

			// A by-ref type uses its element name with no suffix, because ArrayRank adds brackets
			// only for arrays; WriteParameters adds ref or out.
			if (type.IsArray || type.IsByRef)
			{
				// name of an array does not include the type of elements within it
				name = SafeTypeName(type.GetElementType());
				// add correct array rank
				name += ArrayRank(type);
				return name;
			}

			return name;
		}

		/// <summary>
		/// Prefers the namespace-qualified name. It falls back to the short name when FullName or
		/// Namespace is null, or when the namespace is wrapped in angle brackets.
		/// </summary>
		private static string SafeFullTypeName(Type type)
		{
			string name;
			// name of an array does not include the type of elements within it
			if (type.IsArray || type.IsByRef)
			{
				name = SafeFullTypeName(type.GetElementType());
				// add correct array rank
				name += ArrayRank(type);

				return name;
			}
			else
			{
				// A constructed generic type's full name also names its arguments' assemblies, so it
				// keeps the short name.
				if (type.FullName != null && type.Namespace != null && !type.IsConstructedGenericType &&
					!(type.Namespace.StartsWith("<") && type.Namespace.EndsWith(">")))
				{
					name = SafeTypeName(type.FullName);
				}
				else
				{
					name = SafeTypeName(type.Name);
				}
			}
			return name;
		}

		/// <summary>
		/// The brackets hold one comma fewer than the rank. Example: rank 3 gives "[,,]", a
		/// one-dimensional array gives "[]", and a non-array gives "".
		/// </summary>
		private static string ArrayRank(Type type)
		{
			if (type.IsArray)
			{
				int rank = type.GetArrayRank() - 1;
				string ranks = "[";
				for (int ii = 0; ii < rank; ii++)
				{
					ranks += ",";
				}
				ranks += "]";
				return ranks;
			}
			return "";
		}

		/// <summary>
		/// Keeps only the interfaces not already implied by the base type or by another interface
		/// in the set. Example: for a class implementing IList, IList extends ICollection and
		/// IEnumerable, so those two are removed and only IList is listed.
		/// </summary>
		private Type[] GetDeclaredInterfaces(Type type)
		{
			ArrayList typeList = new ArrayList(type.GetInterfaces());
			ArrayList retInterfaces = (ArrayList)typeList.Clone();

			// add base type to the list
			if (type.BaseType != null)
			{
				// Adding the base type removes the interfaces it already implements as well.
				typeList.Add(type.BaseType);
			}

			// compute the difference of two sets
			foreach (object o in typeList)
			{
				// remove each interface from the clone
				foreach (Type i in ((Type)o).GetInterfaces())
				{
					retInterfaces.Remove(i);
				}
			}

			Type[] remainingInter = new Type[retInterfaces.Count];
			for (int ii = 0; ii < retInterfaces.Count; ii++)
			{
				remainingInter[ii] = (Type)retInterfaces[ii];
			}
			
			return remainingInter;
		}

		/// <summary>
		/// The method, field and constructor overloads map CIL access to C# modifiers in the same
		/// order; anything not matched falls through to private.
		/// </summary>
		private static string GetVisibility(MethodInfo i)
		{
			if (i.IsPublic)
				return "public ";
			else if (i.IsFamily)
				return "protected ";
			else if (i.IsAssembly)
				return "internal ";
			else if (i.IsFamilyOrAssembly)
				return "protected internal ";
			else if (i.IsFamilyAndAssembly)
				return "private protected ";
			else
				return "private ";
		}

		private static string GetVisibility(FieldInfo i)
		{
			if (i.IsPublic)
				return "public ";
			else if (i.IsFamily)
				return "protected ";
			else if (i.IsAssembly)
				return "internal ";
			else if (i.IsFamilyOrAssembly)
				return "protected internal ";
			else if (i.IsFamilyAndAssembly)
				return "private protected ";
			else
				return "private ";
		}
		private static string GetVisibility(ConstructorInfo i)
		{
			if (i.IsPublic)
				return "public ";
			else if (i.IsFamily)
				return "protected ";
			else if (i.IsAssembly)
				return "internal ";
			else if (i.IsFamilyOrAssembly)
				return "protected internal ";
			else if (i.IsFamilyAndAssembly)
				return "private protected ";
			else
				return "private ";
		}

		/// <summary>
		/// A top-level non-public type gives internal. A nested private type matches none of the
		/// checks and falls through to private.
		/// </summary>
		private static string GetVisibility(Type i)
		{
			if (i.IsPublic || i.IsNestedPublic)
				return "public ";
			else if (i.IsNestedFamily)
				return "protected ";
			else if (i.IsNestedAssembly)
				return "internal ";
			else if (i.IsNestedFamORAssem)
				return "protected internal ";
			else if (i.IsNestedFamANDAssem)
				return "private protected ";
			else if (i.IsNotPublic)
				return "internal ";

			return "private ";
		}


		/// <summary>
		/// Uses the first accessor GetAccessors returns, non-public ones included; a property with
		/// no accessors is written as public.
		/// </summary>
		private static string GetVisibility(PropertyInfo i)
		{
			if (i.GetAccessors(true).Length >= 1)
				return GetVisibility(i.GetAccessors(true)[0]);
	
			return "public ";
		}

		/// <summary>
		/// Takes visibility from add, then remove, then raise, whichever exists first; an event
		/// with none of them is written as public.
		/// </summary>
		private static string GetVisibility(EventInfo i)
		{
			if (i.GetAddMethod(true) != null)
				return GetVisibility(i.GetAddMethod(true));
			if (i.GetRemoveMethod(true) != null)
				return GetVisibility(i.GetRemoveMethod(true));
			if (i.GetRaiseMethod(true) != null)
				return GetVisibility(i.GetRaiseMethod(true));
		
			return "public ";
		}

	}
}
