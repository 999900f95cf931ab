using System;

namespace Almevo.DiabetesCare.Entities
{
    /// <summary>
    /// A time-of-day interval the readings are grouped by: From included, To not.
    /// </summary>
    public class DayInterval
    {
        public string Name { get; set; }
        public TimeSpan From { get; set; }
        public TimeSpan To { get; set; }
    }
}
