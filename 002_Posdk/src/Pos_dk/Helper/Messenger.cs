/*
 * Delivers messages to handlers registered per message type and optional channel string, without
 * holding subscribers strongly. Register wraps each handler in a WeakAction and stores it in a
 * list per SubscriptionKey, kept in one shared concurrent dictionary. Send copies the matching
 * list under that list's lock and invokes the copies outside it. Dead entries are pruned on
 * Register, Send, Unregister and CleanUp. RemoveIfEmpty drops a key only while it still maps to
 * the emptied list, which is why Register checks the mapping again after taking the lock.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using Pos_dk.Models;

namespace Pos_dk.Helper
{
    public static class Messenger
    {
        /// <summary>
        /// Register, Unregister, Send and CleanUp all touch a list only while holding the lock on
        /// that same list.
        /// </summary>
        private static readonly ConcurrentDictionary<SubscriptionKey, List<WeakAction>> _handlers = new ConcurrentDictionary<SubscriptionKey, List<WeakAction>>();

        public static void Register<TMessage>(object subscriber, Action<TMessage> handler, string channel = null)
        {
            if (subscriber == null) throw new ArgumentNullException(nameof(subscriber));
            if (handler == null) throw new ArgumentNullException(nameof(handler));

            var key = new SubscriptionKey(typeof(TMessage), channel);
            while (true)
            {
                var list = _handlers.GetOrAdd(key, _ => new List<WeakAction>());

                lock (list)
                {
                    // If the list was emptied and removed from the dictionary between GetOrAdd and
                    // the lock, adding to it would lose the subscription, so the loop retries with
                    // the list that is current now.
                    if (!_handlers.TryGetValue(key, out var current) || !ReferenceEquals(current, list))
                        continue;

                    // Dropping collected entries here keeps lists from growing between sends.
                    list.RemoveAll(x => !x.IsAlive);

                    // Sprječava duple subscribeove samog istog handlera/targeta.
                    if (!list.Any(x => x.IsSame(handler)))
                        list.Add(new WeakAction(subscriber, handler));
                    return;
                }
            }
        }

        public static void Unregister(object subscriber)
        {
            if (subscriber == null) return;

            // ToList copies the pairs so RemoveIfEmpty can delete keys during the loop; the
            // subscriber's entries are removed under every type and channel.
            foreach (var pair in _handlers.ToList())
            {
                List<WeakAction> list = pair.Value;

                lock (list)
                {
                    list.RemoveAll(x => !x.IsAlive || x.IsFor(subscriber));
                    RemoveIfEmpty(pair.Key, list);
                }
            }
        }

        public static void Unregister<TMessage>(object subscriber, string channel = null)
        {
            if (subscriber == null) return;

            var key = new SubscriptionKey(typeof(TMessage), channel);

            if (_handlers.TryGetValue(key, out var list))
            {
                lock (list)
                {
                    list.RemoveAll(x => !x.IsAlive || x.IsFor(subscriber));
                    RemoveIfEmpty(key, list);
                }
            }
        }

        /// <summary>
        /// The key uses the compile-time TMessage, so a message reaches only handlers registered
        /// for exactly that type, and the channel must match exactly, null included.
        /// </summary>
        public static void Send<TMessage>(TMessage message, string channel = null)
        {
            var key = new SubscriptionKey(typeof(TMessage), channel);

            if (!_handlers.TryGetValue(key, out var list))
                return;

            WeakAction[] snapshot;

            lock (list)
            {
                list.RemoveAll(x => !x.IsAlive);
                snapshot = list.ToArray();
            }

            // Running on the copy lets a handler register or unregister without changing the list
            // being iterated; an exception from a handler arrives wrapped by MethodInfo.Invoke and
            // stops delivery to the handlers after it.
            foreach (var handler in snapshot)
                handler.Invoke(message);
        }

        public static void CleanUp()
        {
            foreach (var pair in _handlers.ToList())
            {
                List<WeakAction> list = pair.Value;

                lock (list)
                {
                    list.RemoveAll(x => !x.IsAlive);
                    RemoveIfEmpty(pair.Key, list);
                }
            }
        }

        /// <summary>
        /// Closures already recorded in WeakAction's table are not cleared here; they stay tied to
        /// their subscribers.
        /// </summary>
        public static void Reset()
        {
            _handlers.Clear();
        }

        private static void RemoveIfEmpty(SubscriptionKey key, List<WeakAction> list)
        {
            // This Remove deletes the pair only when the key still maps to this very list, so a
            // new list created meanwhile by Register stays in place.
            if (list.Count == 0)
                ((ICollection<KeyValuePair<SubscriptionKey, List<WeakAction>>>)_handlers)
                    .Remove(new KeyValuePair<SubscriptionKey, List<WeakAction>>(key, list));
        }

        /// <summary>
        /// Takes the first cached user control whose Uri ends with the given name and removes all
        /// its subscriptions; nothing happens if none matches.
        /// </summary>
        public static void UnregisterUserControl(string UserControlName)
        {
            // unsubscribe stari user control da se ne trigera više pri svakom paymentu
            var oldUC = GlobalInfo.UserControlsCache.FirstOrDefault(x => x.Uri.EndsWith(UserControlName));
            if (oldUC?.UserControl != null)
            {
                Messenger.Unregister(oldUC.UserControl);
            }

        }

        /// <summary>
        /// Channel comparison is ordinal and case-sensitive, and a null channel is a different key
        /// from an empty one.
        /// </summary>
        private struct SubscriptionKey : IEquatable<SubscriptionKey>
        {
            public readonly Type MessageType;
            public readonly string Channel;

            public SubscriptionKey(Type messageType, string channel)
            {
                MessageType = messageType;
                Channel = channel;
            }

            public bool Equals(SubscriptionKey other)
            {
                return MessageType == other.MessageType
                       && string.Equals(Channel, other.Channel);
            }

            public override bool Equals(object obj)
            {
                return obj is SubscriptionKey key && Equals(key);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    return ((MessageType != null ? MessageType.GetHashCode() : 0) * 397)
                           ^ (Channel != null ? Channel.GetHashCode() : 0);
                }
            }
        }

        /// <summary>
        /// Ne drži strong referencu na subscriber.
        /// To sprječava memory leakove.
        /// A lambda that captures a local has a closure object as its target: the subscriber keeps
        /// that closure alive, so the handler lives as long as the subscriber does.
        /// </summary>
        private sealed class WeakAction
        {
            private static readonly ConditionalWeakTable<object, List<object>> _closures = new ConditionalWeakTable<object, List<object>>();
            private readonly WeakReference _subscriberRef;
            private readonly WeakReference _targetRef;
            private readonly MethodInfo _method;

            public WeakAction(object subscriber, Delegate action)
            {
                if (action == null) throw new ArgumentNullException(nameof(action));

                _subscriberRef = new WeakReference(subscriber);
                // A static handler has no target and leaves _targetRef null, so IsAlive stays true
                // and only Unregister for its subscriber or Reset removes it.
                if (action.Target != null)
                    _targetRef = new WeakReference(action.Target);
                // The lock guards the List values, which the table does not synchronize; a target
                // that is the subscriber itself needs no entry.
                if (action.Target != null && !ReferenceEquals(action.Target, subscriber))
                    lock (_closures) _closures.GetOrCreateValue(subscriber).Add(action.Target);

                _method = action.Method;
            }

            public bool IsAlive
            {
                get
                {
                    if (_targetRef == null)
                        return true;

                    return _targetRef.IsAlive;
                }
            }

            public bool IsFor(object subscriber)
            {
                // Once the subscriber is collected this matches nothing, and the entry goes
                // through IsAlive pruning instead.
                return ReferenceEquals(_subscriberRef.Target, subscriber);
            }

            public bool IsSame(Delegate action)
            {
                if (action == null)
                    return false;

                var target = _targetRef?.Target;
                return ReferenceEquals(target, action.Target) && _method == action.Method;
            }

            public void Invoke(object parameter)
            {
                if (_targetRef == null)
                {
                    _method.Invoke(null, new[] { parameter });
                    return;
                }

                var target = _targetRef.Target;
                // A collected target is skipped silently.
                if (target != null)
                {
                    _method.Invoke(target, new[] { parameter });
                }
            }
        }
    }
}
