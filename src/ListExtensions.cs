using System;
using System.Collections.Generic;

public static class ListExtensions
{
	/// <summary>
	/// The first element that matches, or the default value when none does (or the list is null).
	/// </summary>
	public static T GetFirst<T>( this List<T> list, Predicate<T> match )
	{
		if( list == null )
			return default(T);

		int index = list.FindIndex( match );
		return index >= 0 ? list[index] : default(T);
	}
}
