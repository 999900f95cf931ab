/*
 * Contract for a feed that yields text lines and can be terminated.
 */
using System.Collections.Generic;

namespace ContourDriver
{
    public interface IDeviceDataFeed
    {
        IEnumerable<string> ReadAll();

        void Terminate();

    }
}
