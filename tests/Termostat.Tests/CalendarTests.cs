/*
 * Tests the calendar page models: DoutModel maps a 32-bit output mask to checkboxes and back, and
 * YearModel colours and numbers the days that ranges cover.
 */
using System;
using System.Linq;
using Termostat.Win.models;
using Xunit;
using YearClendar;

namespace Termostat.Tests
{
    public class CalendarTests
    {
        [Fact]
        public void DoutModelGivesBackTheMaskWithChangedBitsAndKeepsHiddenOnes()
        {
            // 0x80000005 has bits 0, 2 and 31 set and only 16 boxes are shown; after bit 0 is
            // cleared and bit 1 set, the mask comes back as 0x80000006 with bit 31 kept.
            var model = new DoutModel(0x80000005, false);
            Assert.Equal(16, model.Bits.Count);
            Assert.Equal(new[] { true, false, true }, model.Bits.Take(3).Select(b => b.IsChecked));
            model.Bits[0].IsChecked = false;
            model.Bits[1].IsChecked = true;
            Assert.Equal(0x80000006u, model.mask_ns_out1i);

            var model24 = new DoutModel(0, true);
            model24.Bits[17].IsChecked = true;
            Assert.Equal(18, model24.Bits.Count);
            Assert.Equal(1u << 17, model24.mask_ns_out1i);
        }

        [Fact]
        public void YearModelMarksTheDaysOfARangeAndTheHigherNumberKeepsADay()
        {
            var year = new YearModel(2024);
            year.SetRange(3, "#FF4BF553", new DateTime(2024, 2, 27), new DateTime(2024, 3, 2, 23, 0, 0));
            // The two ranges overlap on the 2nd, where number 3 beats number 1; the 3rd, covered
            // only by this range, gets 1.
            year.SetRange(1, "#FF0000FF", new DateTime(2024, 3, 2), new DateTime(2024, 3, 3));

            Assert.Equal(new[] { 27, 28, 29 }, year.Feb.Days.Where(d => d.Value != null).Select(d => d.Key.Day));
            Assert.Equal(new[] { 3, 3, 1 }, year.Mar.Days.Take(3).Select(d => d.Value.NUM));
            Assert.Null(year.Mar.Days[3].Value);
            Assert.Equal(4, year.Mar.FirstColumn); // 1 марта 2024 - пятница
        }
    }
}
