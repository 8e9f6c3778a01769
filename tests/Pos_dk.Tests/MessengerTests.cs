/*
 * Messenger is static, so its registrations outlive a single test. Each test therefore uses its
 * own channel and unregisters every subscriber it added. Subscriber records what each handler
 * received, so the assertions can count deliveries per view and channel.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Pos_dk.Helper;
using Xunit;

namespace Pos_dk.Tests
{
    // Views and the card terminal core talk through Messenger: a message reaches the handlers
    // registered for its type and channel, once each, until their subscriber unregisters.
    public class MessengerTests
    {
        private class Subscriber
        {
            public readonly List<string> Received = new List<string>();
            public void OnMessage(string message) => Received.Add(message);
        }

        [Fact]
        public void Send_ReachesHandlersOfTheSameChannelOnceUntilUnregistered()
        {
            var view = new Subscriber();
            var other = new Subscriber();
            Messenger.Register<string>(view, view.OnMessage, "terminal");
            // The same handler is registered twice, yet "approved" arrives once, so a duplicate
            // registration does not double delivery.
            Messenger.Register<string>(view, view.OnMessage, "terminal");
            Messenger.Register<string>(other, other.OnMessage, "display");

            Messenger.Send("approved", "terminal");
            Messenger.Unregister(view);
            Messenger.Send("late", "terminal");

            Assert.Equal(new[] { "approved" }, view.Received);
            Assert.Empty(other.Received);
            // Without this, the "display" handler would stay registered in the static Messenger
            // for later tests.
            Messenger.Unregister(other);
        }

        [Fact]
        public void Send_ReachesALambdaThatCapturesALocalUntilItsSubscriberUnregisters()
        {
            var view = new Subscriber();
            RegisterCapturingLambda(view, "closure");
            // The forced collections would remove a handler that nothing outside Messenger keeps
            // alive. The later assertion shows that the closure still receives "approved".
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            Messenger.Send("approved", "closure");
            Messenger.Unregister(view);
            Messenger.Send("late", "closure");

            Assert.Equal(new[] { "approved" }, view.Received);
        }

        /// <summary>
        /// Kept out of line so that the delegate and its closure are created in their own frame,
        /// and no local of the test method holds them.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RegisterCapturingLambda(Subscriber view, string channel)
        {
            var received = view.Received;
            Messenger.Register<string>(view, message => received.Add(message), channel);
        }
    }
}
