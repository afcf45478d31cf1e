/*
 * Checks EventPool dispatch by tag. Both handlers on tag A receive the value in subscription
 * order, and the B handler is never called.
 */
using System;
using System.Collections.Generic;
using UEventPools;
using Xunit;

namespace Termostat.Tests
{
    public class EventPoolTests
    {
        [Fact]
        public void FiredEventReachesEverySubscriberOfItsTagOnly()
        {
            EventPool pool = new EventPool();
            List<string> got = new List<string>();
            pool.Subscribe("A", (s, e) => got.Add("a1:" + ((ElementEventArgs)e).Value));
            pool.Subscribe("A", (s, e) => got.Add("a2:" + ((ElementEventArgs)e).Value));
            pool.Subscribe("B", (s, e) => got.Add("b"));

            pool.FireEvent("A", new ElementEventArgs("x"));
            // Firing a tag nobody subscribed to must neither throw nor reach any handler.
            pool.FireEvent("unknown tag", new ElementEventArgs("y"));

            Assert.Equal(new[] { "a1:x", "a2:x" }, got);
        }
    }
}
