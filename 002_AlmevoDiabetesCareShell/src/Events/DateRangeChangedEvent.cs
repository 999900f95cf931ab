using System;

namespace Almevo.DiabetesCare.Shell.Events
{
    /// <summary>
    /// Raised by the readings panel when its date range changes.
    /// </summary>
    public class DateRangeChangedEvent : EventArgs
    {
    }
}
