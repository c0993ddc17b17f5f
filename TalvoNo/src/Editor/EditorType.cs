/*
 * Defines a fixed set of named editor kinds as single shared instances, each registered by name in
 * a static map so that Parse turns a name back into the same instance.
 */
using System.Collections.Generic;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Windows.Xps.Serialization;

namespace TalvoNo.Editor
{
	internal sealed class EditorType
	{
		static private Dictionary<string, EditorType> nameDictionary = null;

		static EditorType()
		{
			// This map must exist before the instances below are created, because each constructor
			// registers itself in it.
			nameDictionary = new Dictionary<string, EditorType>();

			Normal = new EditorType("Normal");
			Book = new EditorType("Book");
			Update = new EditorType("Update");
			Unknown = new EditorType("Unknown");
		}

		public static readonly EditorType Normal;
		public static readonly EditorType Book;
		public static readonly EditorType Update;
		public static readonly EditorType Unknown;

		public static EditorType Parse(string editorTypeName)
		{
			EditorType result;

			// The lookup is case-sensitive, so any unregistered name, such as "normal", yields
			// Unknown instead of failing.
			if (!nameDictionary.TryGetValue(editorTypeName, out result))
			{
				result = EditorType.Unknown;
			}

			return result;
		}

		private string name = string.Empty;

		public string Name
		{
			get { return name; }
		}

		private EditorType(string name)
		{
			this.name = name;

			// A second instance with a name already present would make Add throw, which keeps
			// names unique.
			nameDictionary.Add(name, this);
		}

		public override string ToString()
		{
			return name;
		}
	}
}
