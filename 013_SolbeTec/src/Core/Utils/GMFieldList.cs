/*
 * Keeps named values in an immutable linked list that threads can read without locks and extend
 * with compare-and-swap. GMFieldList prepends a new head for each new name through
 * GMInterlocked.UpdateObject. That method builds a replacement from the current reference and
 * retries if another thread swapped it first. The same loop serves copy-on-write insert and remove
 * helpers for read-only collections.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;

namespace SolbeTec.Core.Utils;

public class GMFieldList
{
	/// <summary>
	/// A head is never changed after construction; adding a field makes a new head whose Previous
	/// is the old list.
	/// </summary>
	private sealed class ExtensionFieldListHead<TField>
	{
		public readonly string FieldName;

		public readonly TField ExtensionField;

		public readonly ExtensionFieldListHead<TField> Previous;

		public ExtensionFieldListHead(string fieldName, TField value, ExtensionFieldListHead<TField> link)
		{
			FieldName = fieldName;
			ExtensionField = value;
			Previous = link;
		}
	}

	private ExtensionFieldListHead<object> List;

	public GMFieldList()
	{
		List = null;
	}

	/// <summary>
	/// Builds the instance before the swap. If another thread adds the name first, this instance is
	/// discarded and the second lookup returns the winner's object.
	/// </summary>
	public TFieldType NeedObject<TFieldType>(string fieldName) where TFieldType : class, new()
	{
		object existing = Lookup(fieldName);
		if (existing != null)
		{
			return (TFieldType)existing;
		}
		TFieldType initialValue = new TFieldType();
		GMInterlocked.UpdateObject(ref List, delegate(ExtensionFieldListHead<object> oldList)
		{
			// Checks the list as it stands at swap time, not at the earlier lookup, so a name is
			// stored once even under races.
			return (LookupFieldNameInSpecificList(fieldName, oldList) != null) ? oldList : new ExtensionFieldListHead<object>(fieldName, initialValue, oldList);
		});
		object added = Lookup(fieldName);
		if (added != null)
		{
			return (TFieldType)added;
		}
		throw new Exception("Expected field to be present as we just added it?");
	}

	/// <summary>
	/// Returns null when the name is absent instead of creating it.
	/// </summary>
	public TFieldType CanDoWithoutObject<TFieldType > (string fieldName) where TFieldType : class, new ()
	{
		object obj = Lookup(fieldName);
		if (obj == null)
		{
			return null;
		}
		return (TFieldType)obj;
	}

	private object Lookup(string fieldName)
	{
		return LookupFieldNameInSpecificList(fieldName, List);
	}

	/// <summary>
	/// Walks from the newest entry to the oldest and returns the first match.
	/// </summary>
	private static object LookupFieldNameInSpecificList(string fieldName, ExtensionFieldListHead<object> list)
	{
		while (list != null)
		{
			if (list.FieldName == fieldName)
			{
				return list.ExtensionField;
			}
			list = list.Previous;
		}
		return null;
	}
}
public static class GMInterlocked
{
	public static void InsertAtEnd<T>(ref ReadOnlyCollection<T> theCollectionVariable, T newItem)
	{
		UpdateObject(ref theCollectionVariable, delegate(ReadOnlyCollection<T> originalList)
		{
			int oldCount = ((originalList != null) ? originalList.Count : 0);
			T[] items = new T[oldCount + 1];
			originalList?.CopyTo(items, 0);
			items[oldCount] = newItem;
			return Array.AsReadOnly(items);
		});
	}

	public static void InsertAtStart<T>(ref ReadOnlyCollection<T> theCollectionVariable, T newItem)
	{
		UpdateObject(ref theCollectionVariable, delegate(ReadOnlyCollection<T> originalList)
		{
			T[] items = new T[((originalList == null) ? 0 : originalList.Count) + 1];
			originalList?.CopyTo(items, 1);
			items[0] = newItem;
			return Array.AsReadOnly(items);
		});
	}

	public static void RemoveWhere<T>(ref ReadOnlyCollection<T> theCollectionVariable, Func<T, bool> shouldRemove)
	{
		UpdateObject(ref theCollectionVariable, delegate(ReadOnlyCollection<T> originalList)
		{
			if (originalList == null)
			{
				return null;
			}
			// Returns the original when nothing matched, so UpdateObject skips the write, and
			// returns null when every item was removed.
			ReadOnlyCollection<T> kept = Array.AsReadOnly(originalList.Where((T listener) => !shouldRemove(listener)).ToArray());
			if (kept.Count == originalList.Count)
			{
				return originalList;
			}
			return (kept.Count != 0) ? kept : null;
		});
	}

	/// <summary>
	/// makeReplacementObject may run several times under contention, so it should only build a new
	/// object; returning the same reference ends the loop without writing.
	/// </summary>
	public static void UpdateObject<T>(ref T objectPointer, Func<T, T> makeReplacementObject) where T : class
	{
		T current;
		T replacement;
		do
		{
			current = objectPointer;
			replacement = makeReplacementObject(current);
		}
		while (replacement != current && Interlocked.CompareExchange(ref objectPointer, replacement, current) != current);
	}
}
