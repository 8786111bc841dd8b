/*
 * Checks the client-side entry points, with ben connected by the constructor: chat packets and
 * processes, number generation, server configuration, chat events, presence text and the cached
 * clock. The clock tests set ClockSource's two private static cache fields through reflection and
 * then call GetNow, so each case starts from a chosen cached time and tick count.
 */
using System;
using System.Reflection;
using App.ChatEvents;
using App.ChatPackets;
using App.NumberGeneration;
using App.Presence;
using App.ServerConfig;
using App.Time;
using VCLib.Common;
using Xunit;

namespace Tests
{
    public class ClientCallTests
    {
        readonly Server server = new Server();

        public ClientCallTests() { server.Starter.Connect("ben"); }

        [Fact]
        public void AChatPacketRunsOnTheChatHandlerAndAChatProcessWaits()
        {
            // A chat packet runs at once and returns the handler's result. A chat process is only
            // built, carrying the packet type as a parameter and the data as given.
            Assert.Equal("Ben Bell", ((UserPresence)ChatPacketFactory.CreateChatPacket("InitChatProcess", null)).UserName);

            var process = ChatPacketFactory.CreateChatProcess("GetUsersProcess", "data");
            Assert.Equal("ChatProcess GetUsersProcess data", process.Name + " " + process.GetParameter("PacketType") + " " + process.Data);
        }

        [Fact]
        public void NumbersFollowEachOtherPerEntityAndName()
        {
            // Counters are kept per entity number and name. The second Ticket call gives the first
            // plus one, while a new name for the same entity starts at 1.
            var first = NumberGenerator.GenerateNumber(7, "Ticket");

            Assert.Equal(first + 1, NumberGenerator.GenerateNumber(7, "Ticket"));
            Assert.Equal(1, NumberGenerator.GenerateNumber(7, "Invoice"));
        }

        [Fact]
        public void TheServerConfigurationGivesTheConfiguredValue()
        {
            Assert.Equal("/srv/export", ServerConfigurator.GetServerConfiguration("ExportFolder"));
        }

        [Fact]
        public void AChatEventIsNamedAndTagged()
        {
            var chatEvent = ChatEventFactory.CreateChatEvent("Typing", 42);

            Assert.Equal("CHAT_EVENT Typing 42", chatEvent.Name + " " + chatEvent.GetParameter("EventType") + " " + chatEvent.Data);
        }

        [Fact]
        public void APresencePrintsAsJsonAndItsStatusFollowsTheOnlineFlag()
        {
            var presence = new UserPresence { UserName = "Cat Cole", IsOnline = true };

            Assert.Contains("\"UserName\":\"Cat Cole\"", presence.ToString());
            Assert.Equal("В сети", presence.GetStatusText);
            presence.IsOnline = false;
            Assert.Equal("Не в сети", presence.GetStatusText);
        }

        static readonly FieldInfo cache = typeof(ClockSource).GetField("GetDateTimeCache", BindingFlags.Static | BindingFlags.NonPublic);
        static readonly FieldInfo ticks = typeof(ClockSource).GetField("GetDateTimeTicksCache", BindingFlags.Static | BindingFlags.NonPublic);

        /// <summary>
        /// Both fields are set before GetNow reads them, and as static fields their values stay in
        /// place for later calls in the same process.
        /// </summary>
        static DateTime NowFrom(DateTime cached, long cachedTicks)
        {
            cache.SetValue(null, cached);
            ticks.SetValue(null, cachedTicks);
            return ClockSource.GetNow();
        }

        [Fact]
        public void TheClockAsksTheServerThenMovesTheCachedTimeOn()
        {
            var before = DateTime.Now;
            Assert.InRange(NowFrom(default(DateTime), 0), before, DateTime.Now);

            var noon = new DateTime(2000, 1, 1, 12, 0, 0);
            // Noon, cached 1000 ms of ticks ago, comes back moved on by the elapsed ticks, so the
            // result lands between 1000 and 1500 ms after noon.
            var moved = NowFrom(noon, (uint)Environment.TickCount - 1000L) - noon;
            Assert.InRange(moved.TotalMilliseconds, 1000, 1500);
        }

        [Fact]
        public void ADayChangeOrATickCountThatWentBackAsksTheServerAgain()
        {
            var before = DateTime.Now;
            // Half a second before midnight plus one elapsed second crosses into the next day, and
            // a cached tick count ahead of now means the ticks went back. Both cases fall back to
            // the server's time.
            Assert.InRange(NowFrom(new DateTime(2000, 1, 1, 23, 59, 59, 500), (uint)Environment.TickCount - 1000L), before, DateTime.Now);
            Assert.InRange(NowFrom(new DateTime(2000, 1, 1, 12, 0, 0), (uint)Environment.TickCount + 100000L), before, DateTime.Now);
        }

        [Fact]
        public void InListenerModeTheClockIsLocalAndTheCacheStays()
        {
            Global.VCListenerMode = 1;
            try
            {
                var before = DateTime.Now;
                Assert.InRange(NowFrom(new DateTime(2000, 1, 1), 5), before, DateTime.Now);
                Assert.Equal(new DateTime(2000, 1, 1), cache.GetValue(null));
                Assert.Equal(5L, ticks.GetValue(null));
            }
            finally
            {
                // Restores the static mode so that later tests see the server-backed clock again.
                Global.VCListenerMode = 0;
            }
        }
    }
}
