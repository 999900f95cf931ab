namespace Almevo.DiabetesCare.Commons
{
    /// <summary>
    /// Which kinds of readings a patient has, read in one go.
    /// </summary>
    public class ReadingFlagsAvailability
    {
        public bool HasBeforeMeal { get; set; }
        public bool HasAfterMeal { get; set; }
        public bool HasNoMark { get; set; }
        public bool HasLogbook { get; set; }
        public bool HasFasting { get; set; }
        public bool HasContourLink { get; set; }
        public bool HasContourTs { get; set; }
        public bool HasContourPlus { get; set; }
        public bool HasOnyx { get; set; }
    }
}
