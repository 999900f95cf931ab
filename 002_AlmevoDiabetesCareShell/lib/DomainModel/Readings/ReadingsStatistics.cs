using System.Collections.Generic;
using Almevo.DiabetesCare.DomainModel.Norms.Entities;
using Almevo.DiabetesCare.DomainModel.Readings.Entities;

namespace Almevo.DiabetesCare.DomainModel.Readings
{
    /// <summary>
    /// Count, mean and the readings below, within and above the norms. A reading marked before or
    /// after a meal is held to the pre-meal or post-meal limits, any other to Low and High; a value
    /// equal to a limit is within.
    /// </summary>
    public class ReadingsStatistics
    {
        public ReadingsStatistics(IEnumerable<Reading> readings, ValuesNorm norms)
        {
            decimal sum = 0;
            foreach (var reading in readings)
            {
                Count++;
                sum += reading.Value;
                var place = Compare(reading, norms);
                if (place < 0)
                    Below++;
                else if (place > 0)
                    Above++;
                else
                    Within++;
            }
            if (Count > 0)
                Mean = sum / Count;
        }

        public int Count { get; private set; }
        public int Below { get; private set; }
        public int Within { get; private set; }
        public int Above { get; private set; }

        /// <summary>
        /// Null when there are no readings.
        /// </summary>
        public decimal? Mean { get; private set; }

        public decimal BelowShare { get { return Share(Below); } }
        public decimal WithinShare { get { return Share(Within); } }
        public decimal AboveShare { get { return Share(Above); } }

        /// <summary>
        /// -1 below the reading's limits, 0 within them, 1 above.
        /// </summary>
        public static int Compare(Reading reading, ValuesNorm norms)
        {
            var low = reading.BeforeMeal ? norms.PreMealLow : reading.AfterMeal ? norms.PostMealLow : norms.Low;
            var high = reading.BeforeMeal ? norms.PreMealHigh : reading.AfterMeal ? norms.PostMealHigh : norms.High;
            return reading.Value < low ? -1 : reading.Value > high ? 1 : 0;
        }

        private decimal Share(int count)
        {
            return Count == 0 ? 0 : (decimal)count / Count;
        }
    }
}
