/*
 * Turns a callback that needs some object into a delegate that reaches that object through a
 * WeakReference. Each factory call makes one WeakReference and one closure, and nothing is shared
 * between wrappers. Every call of the returned delegate runs a fresh TryGetTarget, so one call may
 * get the live object and a later one null. Each factory call yields a new delegate instance, so
 * removing a subscription needs the same delegate that was added; wrapping the same object and
 * handler again does not produce an equal one.
 */
using System;


using System.Collections.Specialized;
using static CydaTra.Helpers.IPC;

using System.Windows;

namespace CydaTra
{
	/// <summary>
	/// Each wrapper holds self only through a weak reference, so a subscription does not keep it
	/// alive. The handler and the returned delegate are held strongly, so a handler that captures
	/// self defeats this. After self is collected, the wrapper stays subscribed and still calls the
	/// handler with null, so every handler must check for null. Unsubscribing remains the caller's
	/// job.
	/// </summary>
	public static class Weak
	{
		/// <summary>
		/// For IPC messages. Once self is gone, the handler still runs, with null.
		/// </summary>
		public static Messenger.MessageDelegate IPCMessageDelegate<Self>(Self self, Action<Self, Messenger.MessageDictionary> handler) where Self: class
		{
			// The reference is made once per factory call and captured by the closure, so all
			// messages delivered through this delegate test the same reference.
			WeakReference<Self> weak = new WeakReference<Self>(self);
			return new Messenger.MessageDelegate(dict =>
			{
				// Nothing here ever resets the reference, so once this test fails it fails on
				// every later message.
				if (weak.TryGetTarget(out Self target))
				{
					handler(target, dict);
				}
				else
				{
					// The message is still passed on after collection, so the handler decides
					// whether to drop it or to act without the object.
					handler(null, dict);
				}
			});
		}

		/// <summary>
		/// Wraps a plain EventHandler and keeps the original sender and args.
		/// </summary>
		public static EventHandler EventHandler<Self>(Self self, Action<Self, object, EventArgs> handler) where Self: class
		{
			WeakReference<Self> weak = new WeakReference<Self>(self);
			// Sender and event args pass through unchanged in both branches; only the first
			// argument depends on whether the object is still alive.
			return new EventHandler((o, e) =>
			{
				if (weak.TryGetTarget(out Self target))
				{
					handler(target, o, e);
				}
				else
				{
					handler(null, o, e);
				}
			});
		}

		/// <summary>
		/// Same shape for dependency property change events; e carries the property and its old and
		/// new values untouched.
		/// </summary>
		public static DependencyPropertyChangedEventHandler DependencyPropertyChangedEventHandler<Self>(Self self, Action<Self, object, DependencyPropertyChangedEventArgs> handler) where Self: class
		{
			WeakReference<Self> weak = new WeakReference<Self>(self);
			return new DependencyPropertyChangedEventHandler((o, e) =>
			{
				if (weak.TryGetTarget(out Self target))
				{
					handler(target, o, e);
				}
				else
				{
					handler(null, o, e);
				}
			});
		}

		/// <summary>
		/// Same shape for collection change events, for example from a collection that outlives the
		/// object handling its changes.
		/// </summary>
		public static NotifyCollectionChangedEventHandler NotifyCollectionChangedEventHandler<Self>(Self self, Action<Self, object, NotifyCollectionChangedEventArgs> handler)  where Self: class
		{
			WeakReference<Self> weak = new WeakReference<Self>(self);
			return new NotifyCollectionChangedEventHandler((o, e) =>
			{
				if (weak.TryGetTarget(out Self target))
				{
					handler(target, o, e);
				}
				else
				{
					handler(null, o, e);
				}
			});
		}

		/// <summary>
		/// A parameterless callback: action receives only the object, or null once it has been
		/// collected.
		/// </summary>
		public static Action Action<Self>(Self self, Action<Self> action) where Self : class
		{
			WeakReference<Self> weak = new WeakReference<Self>(self);
			return new Action(() =>
			{
				if (weak.TryGetTarget(out Self target))
				{
					action(target);
				}
				else
				{
					action(null);
				}
			});
		}

		/// <summary>
		/// Once self is gone, the result is whatever action returns when given null.
		/// </summary>
		public static Func<R> Func<Self, R>(Self self, Func<Self, R> action) where Self : class
		{
			WeakReference<Self> weak = new WeakReference<Self>(self);
			return new Func<R>(() =>
			{
				if (weak.TryGetTarget(out Self target))
				{
					return action(target);
				}
				else
				{
					// For example, with action s => s?.Count ?? 0, a call after collection returns
					// 0 rather than throwing.
					return action(null);
				}
			});
		}

		/// <summary>
		/// The remaining overloads differ only in arity and keep the same null rule.
		/// </summary>
		public static Action<T1> Action<Self, T1>(Self self, Action<Self, T1> action) where Self : class
		{
			WeakReference<Self> weak = new WeakReference<Self>(self);
			return new Action<T1>(arg1 =>
			{
				// Here var infers Self from the WeakReference type, the same as the explicit out
				// Self used above.
				if (weak.TryGetTarget(out var target))
				{
					action(target, arg1);
				}
				else
				{
					action(null, arg1);
				}
			});
		}

		/// <summary>
		/// One argument plus a result; the argument is forwarded even when the object is gone.
		/// </summary>
		public static Func<T1, R> Func<Self, T1, R>(Self self, Func<Self, T1, R> action) where Self : class
		{
			WeakReference<Self> weak = new WeakReference<Self>(self);
			return new Func<T1, R>(arg1 =>
			{
				if (weak.TryGetTarget(out var target))
				{
					return action(target, arg1);
				}
				else
				{
					return action(null, arg1);
				}
			});
		}

		/// <summary>
		/// Two-argument action; arguments keep their order after the object in both branches.
		/// </summary>
		public static Action<T1, T2> Action<Self, T1, T2>(Self self, Action<Self, T1, T2> action) where Self : class
		{
			WeakReference<Self> weak = new WeakReference<Self>(self);
			return new Action<T1, T2>((arg1, arg2) =>
			{
				if (weak.TryGetTarget(out var target))
				{
					action(target, arg1, arg2);
				}
				else
				{
					action(null, arg1, arg2);
				}
			});
		}

		/// <summary>
		/// Two-argument function; the result comes from action in both branches, so its null case
		/// must also produce a usable R.
		/// </summary>
		public static Func<T1, T2, R> Func<Self, T1, T2, R>(Self self, Func<Self, T1, T2, R> action) where Self : class
		{
			WeakReference<Self> weak = new WeakReference<Self>(self);
			return new Func<T1, T2, R>((arg1, arg2) =>
			{
				if (weak.TryGetTarget(out var target))
				{
					return action(target, arg1, arg2);
				}
				else
				{
					return action(null, arg1, arg2);
				}
			});
		}

		/// <summary>
		/// Three-argument action with the same forwarding as above.
		/// </summary>
		public static Action<T1, T2, T3> Action<Self, T1, T2, T3>(Self self, Action<Self, T1, T2, T3> action) where Self : class
		{
			WeakReference<Self> weak = new WeakReference<Self>(self);
			return new Action<T1, T2, T3>((arg1, arg2, arg3) =>
			{
				if (weak.TryGetTarget(out var target))
				{
					action(target, arg1, arg2, arg3);
				}
				else
				{
					action(null, arg1, arg2, arg3);
				}
			});
		}

		/// <summary>
		/// Three-argument function with the same null rule for the result.
		/// </summary>
		public static Func<T1, T2, T3, R> Func<Self, T1, T2, T3, R>(Self self, Func<Self, T1, T2, T3, R> action) where Self : class
		{
			WeakReference<Self> weak = new WeakReference<Self>(self);
			return new Func<T1, T2, T3, R>((arg1, arg2, arg3) =>
			{
				if (weak.TryGetTarget(out var target))
				{
					return action(target, arg1, arg2, arg3);
				}
				else
				{
					return action(null, arg1, arg2, arg3);
				}
			});
		}

		/// <summary>
		/// Four-argument action with the same forwarding as above.
		/// </summary>
		public static Action<T1, T2, T3, T4> Action<Self, T1, T2, T3, T4>(Self self, Action<Self, T1, T2, T3, T4> action) where Self : class
		{
			WeakReference<Self> weak = new WeakReference<Self>(self);
			return new Action<T1, T2, T3, T4>((arg1, arg2, arg3, arg4) =>
			{
				if (weak.TryGetTarget(out var target))
				{
					action(target, arg1, arg2, arg3, arg4);
				}
				else
				{
					action(null, arg1, arg2, arg3, arg4);
				}
			});
		}

		/// <summary>
		/// Four-argument function with the same null rule for the result.
		/// </summary>
		public static Func<T1, T2, T3, T4, R> Func<Self, T1, T2, T3, T4, R>(Self self, Func<Self, T1, T2, T3, T4, R> action) where Self : class
		{
			WeakReference<Self> weak = new WeakReference<Self>(self);
			return new Func<T1, T2, T3, T4, R>((arg1, arg2, arg3, arg4) =>
			{
				if (weak.TryGetTarget(out var target))
				{
					return action(target, arg1, arg2, arg3, arg4);
				}
				else
				{
					return action(null, arg1, arg2, arg3, arg4);
				}
			});
		}

		/// <summary>
		/// Five-argument action with the same forwarding as above.
		/// </summary>
		public static Action<T1, T2, T3, T4, T5> Action<Self, T1, T2, T3, T4, T5>(Self self, Action<Self, T1, T2, T3, T4, T5> action) where Self : class
		{
			WeakReference<Self> weak = new WeakReference<Self>(self);
			return new Action<T1, T2, T3, T4, T5>((arg1, arg2, arg3, arg4, arg5) =>
			{
				if (weak.TryGetTarget(out var target))
				{
					action(target, arg1, arg2, arg3, arg4, arg5);
				}
				else
				{
					action(null, arg1, arg2, arg3, arg4, arg5);
				}
			});
		}

		/// <summary>
		/// Five arguments besides the object is the highest arity here; a callback with more has no
		/// matching overload.
		/// </summary>
		public static Func<T1, T2, T3, T4, T5, R> Func<Self, T1, T2, T3, T4, T5, R>(Self self, Func<Self, T1, T2, T3, T4, T5, R> action) where Self : class
		{
			WeakReference<Self> weak = new WeakReference<Self>(self);
			return new Func<T1, T2, T3, T4, T5, R>((arg1, arg2, arg3, arg4, arg5) =>
			{
				if (weak.TryGetTarget(out var target))
				{
					return action(target, arg1, arg2, arg3, arg4, arg5);
				}
				else
				{
					return action(null, arg1, arg2, arg3, arg4, arg5);
				}
			});
		}
	}
}
