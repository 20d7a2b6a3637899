/*
 * A synchronous in-process publish/subscribe service keyed by the exact type argument T.
 * Subscribers are identified by an account object held through a weak reference, while their
 * action delegates are held strongly. Push copies the subscriber list under the lock and invokes
 * the copies outside it, so handlers can subscribe or unsubscribe during delivery without changing
 * the list being walked. Push runs every handler before it returns an already completed task.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System;

namespace CalvaLix.Common.Services.Implementation
{
    public class TriggerService : ITriggerService
    {
        private readonly object _sync = new object();
        private readonly Dictionary<Type, List<Subscription>> _subscriptions = new Dictionary<Type, List<Subscription>>();

        public Task Push<T>(T value)
        {
            List<Subscription> snapshot;
            lock (_sync)
            {
                // Matching is on typeof(T) exactly, so a handler subscribed for a base type does
                // not receive a push of a derived type argument.
                if (!_subscriptions.TryGetValue(typeof(T), out var subs))
                    return Task.CompletedTask;
                snapshot = subs.ToList();
            }

            foreach (var sub in snapshot)
            {
                // Dead subscribers are skipped here; the next Subscribe for this type removes them.
                if (!sub.Account.IsAlive)
                    continue;
                try
                {
                    ((Action<T>)sub.Action)(value);
                }
                catch
                {
                    // one subscriber must not break delivery to others
                }
            }

            return Task.CompletedTask;
        }

        public void Subscribe<T>(object account, Action<T> action)
        {
            lock (_sync)
            {
                if (!_subscriptions.TryGetValue(typeof(T), out var subs))
                {
                    subs = new List<Subscription>();
                    _subscriptions[typeof(T)] = subs;
                }

                // An identical account and delegate pair is ignored; delegate equality compares
                // both target and method.
                if (subs.Any(s => s.Account.Target == account && Equals(s.Action, action)))
                    return;

                // Prunes entries whose account was collected before adding the new one.
                subs.RemoveAll(s => !s.Account.IsAlive);
                subs.Add(new Subscription
                {
                    Account = new WeakReference(account),
                    Action = action,
                });
            }
        }

        public void Unsubscribe<T>(object account, Action<T> action = null)
        {
            lock (_sync)
            {
                if (!_subscriptions.TryGetValue(typeof(T), out var subs))
                    return;

                // A null action removes every subscription of this account for T.
                subs.RemoveAll(s => s.Account.Target == account
                    && (action == null || Equals(s.Action, action)));
            }
        }

        public void UnsubscribeFromAll(object account)
        {
            lock (_sync)
            {
                foreach (var subs in _subscriptions.Values)
                    subs.RemoveAll(s => s.Account.Target == account);
            }
        }

        /// <summary>
        /// Pairs the weakly held account with its handler, stored as Delegate and cast back to
        /// Action&lt;T&gt; in Push.
        /// </summary>
        private struct Subscription
        {
            public WeakReference Account { get; set; }
            public Delegate Action { get; set; }
        }
    }
}
