using System;
using System.Reflection;

namespace MailClient.Utils
{
	/// <summary>
	/// Weak event subscriptions: the subscriber can be collected while the event source lives on.
	/// </summary>
	public static class EventHandlerUtils
	{
		/// <summary>
		/// Wraps a handler so that the event holds its target only weakly. Once the target has
		/// been collected, the next call of the wrapper passes the wrapper to
		/// <paramref name="unregister"/>, which removes it from the event. A handler without a
		/// target (a static method) is returned unchanged.
		/// </summary>
		public static EventHandler<TEventArgs> MakeWeak<TEventArgs>(EventHandler<TEventArgs> eventHandler, Action<EventHandler<TEventArgs>> unregister)
			where TEventArgs : EventArgs
		{
			if (eventHandler.Method.IsStatic || eventHandler.Target == null)
			{
				return eventHandler;
			}
			Type wrapperType = typeof(WeakEventHandler<,>).MakeGenericType(eventHandler.Method.DeclaringType, typeof(TEventArgs));
			IWeakEventHandler<TEventArgs> wrapper = (IWeakEventHandler<TEventArgs>)Activator.CreateInstance(wrapperType, eventHandler, unregister);
			return wrapper.Handler;
		}

		private interface IWeakEventHandler<TEventArgs>
			where TEventArgs : EventArgs
		{
			EventHandler<TEventArgs> Handler { get; }
		}

		private sealed class WeakEventHandler<TTarget, TEventArgs> : IWeakEventHandler<TEventArgs>
			where TTarget : class
			where TEventArgs : EventArgs
		{
			private delegate void OpenEventHandler(TTarget target, object sender, TEventArgs e);

			private readonly WeakReference targetReference;
			private readonly OpenEventHandler openHandler;
			private readonly EventHandler<TEventArgs> handler;
			private Action<EventHandler<TEventArgs>> unregister;

			public WeakEventHandler(EventHandler<TEventArgs> eventHandler, Action<EventHandler<TEventArgs>> unregister)
			{
				this.targetReference = new WeakReference(eventHandler.Target);
				this.openHandler = (OpenEventHandler)Delegate.CreateDelegate(typeof(OpenEventHandler), null, eventHandler.Method);
				this.handler = Invoke;
				this.unregister = unregister;
			}

			public EventHandler<TEventArgs> Handler
			{
				get { return handler; }
			}

			private void Invoke(object sender, TEventArgs e)
			{
				TTarget target = (TTarget)targetReference.Target;
				if (target != null)
				{
					openHandler(target, sender, e);
				}
				else if (unregister != null)
				{
					unregister(handler);
					unregister = null;
				}
			}
		}
	}
}
