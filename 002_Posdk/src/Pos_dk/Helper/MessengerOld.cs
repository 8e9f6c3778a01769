/*
 * A static publish and subscribe hub: Register stores a handler under its message type and an
 * optional channel, and Send calls every handler stored under exactly that pair. Handlers are kept
 * as WeakDelegate, which holds the handler's target only weakly, so a subscriber that is collected
 * stops getting messages. One dictionary finds handlers by message key for Send; the other finds
 * them by subscriber for Unregister, and Register writes the same WeakDelegate instance into both.
 * Each handler list is locked on itself whenever it is read or changed, and CleanUp drops dead
 * entries.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace Pos_dk.Helper
{
    [System.Diagnostics.DebuggerStepThrough]
    public static class MessengerOld
    {
        /// <summary>
        /// One list per message type and channel; Send reads it.
        /// </summary>
        private static readonly ConcurrentDictionary<SubscriptionKey, List<WeakDelegate>> registeredHandlers = new ConcurrentDictionary<SubscriptionKey, List<WeakDelegate>>();

        /// <summary>
        /// WeakReference compares by reference, so this dictionary is only found again by scanning
        /// Keys for the same Target, as Register and Unregister do.
        /// </summary>
        private static readonly ConcurrentDictionary<WeakReference, List<WeakDelegate>> subscriberHandlers = new ConcurrentDictionary<WeakReference, List<WeakDelegate>>();

        public static void Register<TMessage>(object subscriber, Action<TMessage> handler, string channel = null)
        {
            // RuntimeHelpers.GetHashCode gives the identity hash even when the type overrides
            // GetHashCode. A null subscriber throws here.
            Console.WriteLine($"REGISTER subscriber type={subscriber.GetType().Name}, id={RuntimeHelpers.GetHashCode(subscriber)}");
            // An existing live key for this subscriber is reused so that all of its handlers
            // collect under one entry.
            WeakReference weakSubscriber = subscriberHandlers.Keys.FirstOrDefault((WeakReference r) => r.IsAlive && r.Target == subscriber);
            if (weakSubscriber == null)
            {
                weakSubscriber = new WeakReference(subscriber);
            }

            var weakHandler = new WeakDelegate(handler);
            var key = new SubscriptionKey(typeof(TMessage), channel);
            registeredHandlers.AddOrUpdate(
                key,
                _ => new List<WeakDelegate> { weakHandler },
                (_, handlers) =>
                {
                    // ConcurrentDictionary may run this update function more than once under
                    // contention; the duplicate check keeps a repeat run from adding the handler
                    // twice.
                    lock (handlers)
                    {
                        // The same target and method count as the same handler, so registering a
                        // handler twice keeps one entry.
                        if (!handlers.Any((WeakDelegate h) => h.IsSameAs(weakHandler)))
                        {
                            handlers.Add(weakHandler);
                        }
                    }
                    return handlers;
                }
            );
            subscriberHandlers.AddOrUpdate(
                weakSubscriber!,
                _ => new List<WeakDelegate> { weakHandler },
                (_, handlers) =>
                {
                    lock (handlers)
                    {
                        if (!handlers.Any((WeakDelegate h) => h.IsSameAs(weakHandler)))
                        {
                            handlers.Add(weakHandler);
                        }
                    }

                    return handlers;
                }
            );
        }
        public static void UnregisterOld(object subscriber)
        {
            WeakReference weakSubscriber = subscriberHandlers.Keys.FirstOrDefault(r => r.IsAlive && r.Target == subscriber);
            if (weakSubscriber == null)
            {
                return;
            }

            if (!subscriberHandlers.TryRemove(weakSubscriber, out List<WeakDelegate> handlers))
            {
                return;
            }

            foreach (List<WeakDelegate> registered in registeredHandlers.Values)
            {
                lock (registered)
                {
                    foreach (WeakDelegate handler in handlers.ToList())
                    {
                        // List.Remove matches by reference, which finds the handler because
                        // Register put the same WeakDelegate instance in both dictionaries.
                        if (registered.Remove(handler))
                        {
                            handlers.Remove(handler);
                        }
                    }
                }
            }
        }
        public static void Unregister(object subscriber)
        {
            if (subscriber == null)
            {
                return;
            }

            Console.WriteLine($"UNREGISTER subscriber type={subscriber.GetType().Name}, id={RuntimeHelpers.GetHashCode(subscriber)}");
            // Copies the handlers of every live entry for this subscriber under each list's lock.
            List<WeakDelegate> owned = subscriberHandlers.Where(p => p.Key.IsAlive && p.Key.Target == subscriber).SelectMany(p => { lock (p.Value) { return p.Value.ToList(); } }).ToList();
            foreach (KeyValuePair<SubscriptionKey, List<WeakDelegate>> item in registeredHandlers)
            {
                List<WeakDelegate> handlers = item.Value;
                lock (handlers)
                {
                    // The second test also removes lambda handlers whose target is a closure
                    // rather than the subscriber. Owned handlers with no target, such as static
                    // methods, are left out, since they would match every registration of the same
                    // method.
                    handlers.RemoveAll((WeakDelegate h) => h.IsForSubscriber(subscriber) || owned.Any(o => o.Target != null && o.IsSameAs(h)));
                }
            }

            foreach (WeakReference weakSubscriber in subscriberHandlers.Keys.Where((WeakReference r) => r.IsAlive && r.Target == subscriber).ToList())
            {
                subscriberHandlers.TryRemove(weakSubscriber, out List<WeakDelegate> _);
            }
        }

        /// <summary>
        /// The key uses the compile-time TMessage, so Send&lt;object&gt;(text) does not reach a
        /// handler registered with Register&lt;string&gt;. A pair with no handlers does nothing.
        /// </summary>
        public static void Send<TMessage>(TMessage message, string channel = null)
        {
            var key = new SubscriptionKey(typeof(TMessage), channel);
            if (registeredHandlers.TryGetValue(key, out List<WeakDelegate> handlers))
            {
                WeakDelegate[] handlersCopy;
                lock (handlers)
                {
                    // The copy is taken under the lock so that handlers may register or unregister
                    // during dispatch; they are then called outside the lock, in registration
                    // order, on the caller's thread.
                    handlersCopy = new WeakDelegate[handlers.Count];
                    handlers.CopyTo(handlersCopy);
                }

                WeakDelegate[] array = handlersCopy;
                foreach (WeakDelegate handler in array)
                {
                    try
                    {
                        handler.Invoke(message);
                    }
                    catch (TargetInvocationException ex)
                    {
                        if (ex.InnerException != null)
                        {
                            // MethodInfo.Invoke wraps a handler's exception; the inner one is
                            // rethrown with its own stack, and the handlers after it in the array
                            // are not called.
                            ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                        }

                        throw;
                    }
                }
            }
        }

        public static void CleanUp()
        {
            foreach (KeyValuePair<SubscriptionKey, List<WeakDelegate>> item in registeredHandlers)
            {
                List<WeakDelegate> handlers = item.Value;
                lock (handlers)
                {
                    foreach (WeakDelegate handler in handlers.ToList())
                    {
                        if (!handler.IsAlive)
                        {
                            handlers.Remove(handler);
                        }
                    }

                    // A key whose list is empty is removed, so the next Register for it starts a
                    // new list.
                    if (handlers.Count == 0)
                    {
                        registeredHandlers.TryRemove(item.Key, out List<WeakDelegate> _);
                    }
                }
            }

            foreach (KeyValuePair<WeakReference, List<WeakDelegate>> item2 in subscriberHandlers)
            {
                if (!item2.Key.IsAlive)
                {
                    subscriberHandlers.TryRemove(item2.Key, out List<WeakDelegate> _);
                }
            }
        }

        public static void Reset()
        {
            registeredHandlers.Clear();
            subscriberHandlers.Clear();
        }

        /// <summary>
        /// Equality compares both fields, so channel "orders" and a null channel are separate
        /// subscriptions for the same message type.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        private struct SubscriptionKey
        {
            public readonly Type MessageType;

            public readonly string Channel;

            public SubscriptionKey(Type messageType, string channel)
            {
                MessageType = messageType;
                Channel = channel;
            }
        }
    }

    public class WeakDelegate
    {
        private readonly WeakReference _targetReference;

        private readonly MethodInfo _method;

        private readonly object? _closure;

        /// <summary>
        /// A null reference means a static method, which never dies.
        /// </summary>
        public bool IsAlive => _targetReference == null || _targetReference.IsAlive;

        public WeakDelegate(Delegate handler)
        {
            if (handler.Target != null)
            {
                _targetReference = new WeakReference(handler.Target);
                // A lambda that captures locals has a compiler-generated object as its target, and
                // only the delegate refers to it; holding it strongly here keeps such a handler
                // working until it is removed.
                if (handler.Target.GetType().IsDefined(typeof(CompilerGeneratedAttribute), false))
                {
                    _closure = handler.Target;
                }
            }

            _method = handler.Method;
        }
         

        public object? Target => _targetReference?.Target;

        public bool IsSameAs(WeakDelegate other)
        {
            if (other == null)
            {
                return false;
            }

            // Once both targets are collected both read null, so two dead handlers of the same
            // method compare equal.
            return Target == other.Target && _method == other._method;
        }


        public bool IsForSubscriber(object subscriber)
        {
            return _targetReference != null && _targetReference.IsAlive && _targetReference.Target == subscriber;
        }

        /// <summary>
        /// Send passes the message as the single argument. A handler whose target has been
        /// collected is skipped without an error.
        /// </summary>
        public void Invoke(params object[] arguments)
        {
            if (_targetReference == null)
            {
                _method.Invoke(null, arguments);
            }
            else if (_targetReference.IsAlive)
            {
                _method.Invoke(_targetReference.Target, arguments);
            }
        }
    }
}
