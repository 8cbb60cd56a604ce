// Stand-in for the UnityScript and Boo runtime (UnityScript.Lang, Boo.Lang.Runtime) that scripts converted
// from UnityScript call; no registry serves it. Only the members that the scripts call.
using System;
using System.Collections;

namespace UnityScript.Lang
{
	/// <summary>UnityScript's growable Array of any objects.</summary>
	public class Array : ArrayList
	{
		public int length => Count;

		public Array slice(int start)
		{
			var part = new Array();
			part.AddRange(GetRange(start, Count - start));
			return part;
		}
	}

	public static class UnityRuntimeServices
	{
		/// <summary>A list is walked by index, so that Update can write a changed element back.</summary>
		class ListCursor : IEnumerator
		{
			internal IList list;
			internal int index = -1;
			public object Current => list[index];
			public bool MoveNext() => ++index < list.Count;
			public void Reset() => index = -1;
		}

		public static IEnumerator GetEnumerator(object collection) =>
			collection is IList list ? new ListCursor { list = list } : ((IEnumerable)collection).GetEnumerator();

		public static void Update(IEnumerator enumerator, object value)
		{
			if (enumerator is ListCursor cursor && !Equals(cursor.list[cursor.index], value))
				cursor.list[cursor.index] = value;
		}
	}
}

namespace Boo.Lang.Runtime
{
	public static class RuntimeServices
	{
		public static object Coerce(object value, Type type) =>
			type.IsInstanceOfType(value) ? value : Convert.ChangeType(value, type);
	}
}
