/*
 * Builds object predicates from typed functions and combines predicates with short-circuiting OR
 * and AND.
 */
using System;

using ViewKit;

using NORSANEX;

namespace CydaTra
{
	public static class PredicateHelper<T>
	{
		public static Predicate<object> Create(Func<T, bool> function)
		{
			return new Predicate<object>(o =>
			{
				T t;
				// A null or an object of another type yields false without calling the function.
				if (o is T)
				{
					t = (T)o;
				}
				else
				{
					return false;
				}

				return function(t);
			});
		}

		public static Predicate<object> CompoundOr(Predicate<object>[] predicates)
		{
			return new Predicate<object>(o =>
			{
				foreach (var predicate in predicates)
				{
					if (predicate(o))
					{
						return true;
					}
				}
				// An empty array gives false, while CompoundAnd gives true for an empty array;
				// both stop at the first deciding predicate.
				return false;
			});
		}

		public static Predicate<object> CompoundAnd(Predicate<object>[] predicates)
		{
			return new Predicate<object>(o =>
			{
				foreach (var predicate in predicates)
				{
					if (!predicate(o))
					{
						return false;
					}
				}
				return true;
			});
		}
	}
}
