/*
 * Tests how a single reading is placed against the norms, and how a set of readings is counted
 * below, within and above the norm with a mean and shares.
 */
using System.Linq;
using Almevo.DiabetesCare.DomainModel.Norms.Entities;
using Almevo.DiabetesCare.DomainModel.Readings;
using Almevo.DiabetesCare.DomainModel.Readings.Entities;
using Xunit;

namespace Almevo.DiabetesCare.Tests
{
    public class ReadingsStatisticsTests
    {
        /// <summary>
        /// Each meal mark has its own limits: unmarked readings use Low and High, before-meal
        /// readings the PreMeal pair, after-meal readings the PostMeal pair.
        /// </summary>
        private static readonly ValuesNorm Norms = new ValuesNorm { Low = 70, High = 180, PreMealLow = 80, PreMealHigh = 130, PostMealLow = 90, PostMealHigh = 200 };

        [Theory]
        [InlineData(70, false, false, 0)]
        [InlineData(69.9, false, false, -1)]
        [InlineData(180.1, false, false, 1)]
        [InlineData(75, true, false, -1)]
        [InlineData(131, true, false, 1)]
        [InlineData(85, false, true, -1)]
        [InlineData(200, false, true, 0)]
        public void ReadingIsPlacedAgainstTheLimitsOfItsMealMark(double value, bool beforeMeal, bool afterMeal, int expected)
        {
            // Limits are inclusive, so 70 and a post-meal 200 give 0, while 75 before a meal is
            // below 80 and 85 after a meal is below 90.
            Assert.Equal(expected, ReadingsStatistics.Compare(new Reading { Value = (decimal)value, BeforeMeal = beforeMeal, AfterMeal = afterMeal }, Norms));
        }

        [Fact]
        public void SharesAndMeanCoverEveryReading()
        {
            var statistics = new ReadingsStatistics(new[] { 60m, 70m, 180m, 200m }.Select(v => new Reading { Value = v }), Norms);

            // 60 is below, 70 and 180 sit on the limits and count as within, 200 is above; the
            // mean is 510 / 4 = 127.5.
            Assert.Equal(new object[] { 4, 1, 2, 1, 127.5m }, new object[] { statistics.Count, statistics.Below, statistics.Within, statistics.Above, statistics.Mean });
            Assert.Equal(new[] { 0.25m, 0.5m, 0.25m }, new[] { statistics.BelowShare, statistics.WithinShare, statistics.AboveShare });
        }

        [Fact]
        public void NoReadingsHaveNoMeanAndNoShares()
        {
            var statistics = new ReadingsStatistics(new Reading[0], Norms);

            Assert.Null(statistics.Mean);
            // With nothing to count, the mean stays null and every share is 0 rather than a
            // division by zero.
            Assert.Equal(new[] { 0m, 0m, 0m }, new[] { statistics.BelowShare, statistics.WithinShare, statistics.AboveShare });
        }
    }
}
