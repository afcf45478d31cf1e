/*
 * Checks that copying the model's saved state back with ECopy undoes a valid End edit and a
 * rejected Teco value. It also checks that this clears the error flags on the range and on its
 * Emodes3.
 */
using System;
using Termostat.Unit;
using Termostat.Win.models;
using Xunit;

namespace Termostat.Tests
{
    public class Mode3RangeEditTests
    {
        [Fact]
        public void CancelRestoresTheRangeAndClearsARejectedValue()
        {
            Emodes3 modes = new Emodes3();
            EconomyTHRande range = modes.Ranges[2];
            range.Begin = new DateTime(2026, 1, 10);
            range.End = new DateTime(2026, 2, 1);
            range.SetItHasValue(true);
            // The model is built before the edits, so model._base holds the range as it was at
            // that point.
            Mode3RangeEditModel model = new Mode3RangeEditModel(range);

            range.End = new DateTime(2026, 3, 5);
            range.Teco.Value = 200; // вне 0..95: отвергнуто, ошибка
            Assert.True(modes.HasError);
            range.ECopy(model._base); // Отмена / Alt-F4

            Assert.Equal(new DateTime(2026, 2, 1), range.End);
            // The test never assigns 15; it is the Teco value the range held when the model was
            // made.
            Assert.Equal(15, range.Teco.Value);
            Assert.True(range.ItHasValue);
            Assert.False(range.HasError);
            Assert.False(modes.HasError);
        }
    }
}
