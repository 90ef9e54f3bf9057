/*
 * Checks the event store, where blocks of timed entries are keyed by type and channel inside a
 * site's event set. It covers their XML round trip, the rules for ordering and replacing entries,
 * the span of dates the blocks cover, and their conversion into logging functions. Block and
 * Events build fixtures from minute offsets against one fixed start time. Minutes prints a block
 * back as offset=value pairs, so each test can compare a whole block with one string. Every entry
 * the helpers add carries the value 0.5, and the interval sums in the last test are counted in
 * those units.
 */
using System;
using System.Collections.Generic;
using DalleRex.CommonData;
using Xunit;

namespace DalleRex.Tests
{
    public class EventDataTests
    {
        /// <summary>
        /// Fixed origin for every fixture time; all offsets in this class, and all strings from
        /// Minutes, are minutes after it.
        /// </summary>
        private static readonly DateTime m_dtStart = new DateTime(2024, 1, 1);

        /// <summary>
        /// A block with one event at each of the given minutes after m_dtStart, valued 0.5 each.
        /// </summary>
        internal static EventDataBlock Block(EventDataBlockTypes a_eType, string a_strChannel, params int[] a_aiMinutes)
        {
            // Entries go in through AddEvent, which keeps the block in time order, so the order of
            // a_aiMinutes does not matter to the result.
            EventDataBlock objBlock = new EventDataBlock(a_eType, a_strChannel);
            foreach (int iMinutes in a_aiMinutes)
            {
                objBlock.AddEvent(new EventEntry(m_dtStart.AddMinutes(iMinutes), 0.5));
            }
            return objBlock;
        }

        /// <summary>
        /// Each block is handed to SetEventDataBlock in turn, so a later block with the same type
        /// and channel replaces an earlier one rather than adding a second.
        /// </summary>
        internal static EventData Events(string a_strSite, params EventDataBlock[] a_aobjBlocks)
        {
            EventData objEvents = new EventData();
            objEvents.SiteName = a_strSite;
            foreach (EventDataBlock objBlock in a_aobjBlocks)
            {
                objEvents.SetEventDataBlock(objBlock);
            }
            return objEvents;
        }

        private static string Minutes(EventDataBlock a_objBlock)
        {
            // Each entry becomes minutes-after-start, then '=', then its value, joined by commas;
            // entries at 5 and 10 valued 0.5 give "5=0.5,10=0.5".
            return string.Join(",", a_objBlock.EventDataEntries.ConvertAll(e => (e.EventTime - m_dtStart).TotalMinutes + "=" + e.Value).ToArray());
        }

        [Fact]
        public void Events_written_as_xml_read_back_whole_or_by_type()
        {
            // The rain block gets an extra parameter so the round trip can be seen to carry
            // parameters as well as entries.
            EventDataBlock objRain = Block(EventDataBlockTypes.RainGauge, "1", 5, 10);
            objRain.AddParameters(new Dictionary<string, string> { { "Resolution", "0.2" } });
            // The NONE block with an empty channel checks that its entries come back as
            // SystemEventEntry rather than plain EventEntry.
            EventData objEvents = Events("Site 1", objRain, Block(EventDataBlockTypes.Pump, "2", 7), Block(EventDataBlockTypes.NONE, "", 600));

            EventData objRead = new EventData();
            // Loading with ALL keeps every block, so all three come back.
            objRead.LoadXMLData(objEvents.GetXMLData(), EventDataBlockTypes.ALL);
            Assert.Equal("Site 1", objRead.SiteName);
            Assert.Equal(3, objRead.EventDataBlocks.Count);
            EventDataBlock objReadRain = objRead.GetEventDataBlock(EventDataBlockTypes.RainGauge, "1");
            Assert.Equal("0.2", objReadRain.ExtraParameters["Resolution"]);
            Assert.Equal("5=0.5,10=0.5", Minutes(objReadRain));
            Assert.IsType<SystemEventEntry>(objRead.GetEventDataBlock(EventDataBlockTypes.NONE, "").EventDataEntries[0]);

            EventData objPumps = new EventData();
            // Loading the same XML with one type keeps only the matching block, and the channel
            // given to its constructor comes back as the Channel extra parameter.
            objPumps.LoadXMLData(objEvents.GetXMLData(), EventDataBlockTypes.Pump);
            Assert.Single(objPumps.EventDataBlocks);
            Assert.Equal("2", objPumps.EventDataBlocks[0].ExtraParameters["Channel"]);

            // A fresh event set with nothing in it writes out as an empty string.
            Assert.Equal("", new EventData().GetXMLData());
        }

        [Fact]
        public void AddEvent_keeps_time_order_and_replaces_an_entry_at_a_held_time()
        {
            // The entries go in out of order at 20, 5 and 10; the later entry at minute 10 with
            // value 3 replaces the 0.5 held there instead of adding a second entry.
            EventDataBlock objBlock = Block(EventDataBlockTypes.Pump, "1", 20, 5, 10);
            objBlock.AddEvent(new EventEntry(m_dtStart.AddMinutes(10), 3));
            Assert.Equal("5=0.5,10=3,20=0.5", Minutes(objBlock));
        }

        [Fact]
        public void Blocks_are_set_and_removed_by_type_and_channel()
        {
            EventData objEvents = Events("Site 1", Block(EventDataBlockTypes.Pump, "1", 5), Block(EventDataBlockTypes.Pump, "2", 5));
            // This block has the same type and channel as the first one, so it replaces it: the
            // count stays 2 and channel 1 now holds only minute 30.
            objEvents.SetEventDataBlock(Block(EventDataBlockTypes.Pump, "1", 30));
            Assert.Equal(2, objEvents.EventDataBlocks.Count);
            Assert.Equal("30=0.5", Minutes(objEvents.GetEventDataBlock(EventDataBlockTypes.Pump, "1")));

            // Removing a type and channel pair that isn't held returns false.
            Assert.False(objEvents.RemoveEventDataBlock(EventDataBlockTypes.Overflow, "1"));
            Assert.True(objEvents.RemoveEventDataBlock(EventDataBlockTypes.Pump, "2"));
            Assert.Null(objEvents.GetEventDataBlock(EventDataBlockTypes.Pump, "2"));
            Assert.False(objEvents.IsEmpty);
        }

        [Fact]
        public void Dates_span_all_entries_and_the_last_read_back_is_found()
        {
            // StartDate and EndDate span every block, so they give 10 and 90 from the Pump and
            // rain blocks; the system entries at 40 and 60 fall inside that span.
            EventData objEvents = Events("Site 1", Block(EventDataBlockTypes.Pump, "1", 30, 90), Block(EventDataBlockTypes.RainGauge, "1", 10));
            EventDataBlock objSystem = new EventDataBlock(EventDataBlockTypes.NONE, "");
            // The system entries are added as 60 and then 40; GetLastReadBack still returns the
            // one at 60.
            objSystem.AddEvent(new SystemEventEntry(m_dtStart.AddMinutes(60), 0));
            objSystem.AddEvent(new SystemEventEntry(m_dtStart.AddMinutes(40), 0));
            objEvents.SetEventDataBlock(objSystem);

            Assert.Equal(m_dtStart.AddMinutes(10), objEvents.StartDate);
            Assert.Equal(m_dtStart.AddMinutes(90), objEvents.EndDate);
            Assert.Equal(m_dtStart.AddMinutes(60), objSystem.GetLastReadBack().EventTime);
            // A block holding only plain EventEntry items has no read-back entry, so the result is
            // null.
            Assert.Null(Block(EventDataBlockTypes.Pump, "1", 5).GetLastReadBack());
        }

        [Fact]
        public void Events_become_logging_functions_per_event_and_per_interval()
        {
            EventData objEvents = Events("Site 1", Block(EventDataBlockTypes.RainGauge, "1", 5, 10, 50));

            // The non-derived function gives one logged block per event, starting at the event
            // time, with the event value as its single reading.
            LoggingFunction objEach = objEvents.CreateNonDerivedLoggingFunction(EventDataBlockTypes.RainGauge, "1");
            Assert.Equal("Site 1", objEach.SiteName);
            Assert.Equal(new[] { 5.0, 10, 50 }, objEach.LoggedDataBlocks.ConvertAll(b => (b.DataStart - m_dtStart).TotalMinutes).ToArray());
            Assert.True(objEach.LoggedDataBlocks.TrueForAll(b => b.DataReadings.Count == 1 && b.DataReadings[0] == 0.5));

            // With 15-minute intervals from the start, minutes 5 and 10 sum to 1.0, the next two
            // intervals hold no events and give 0, and minute 50 gives 0.5; all four sums sit in
            // one block.
            LoggingFunction objSums = objEvents.CreateDerivedLoggingFunction(TimeSpan.FromMinutes(15), EventDataBlockTypes.RainGauge, "1");
            Assert.True(objSums.IsDerived);
            Assert.Single(objSums.LoggedDataBlocks);
            Assert.Equal(m_dtStart, objSums.DataStart);
            Assert.Equal(new[] { 1.0, 0, 0, 0.5 }, objSums.LoggedDataBlocks[0].DataReadings.ToArray());

            // A type or channel with no matching block gives null from either method.
            Assert.Null(objEvents.CreateNonDerivedLoggingFunction(EventDataBlockTypes.Pump, "1"));
            Assert.Null(objEvents.CreateDerivedLoggingFunction(TimeSpan.FromMinutes(15), EventDataBlockTypes.RainGauge, "2"));
        }
    }
}
