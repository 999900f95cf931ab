/*
 * Reports whether the shared OnyxMeter instance connects, returning its IsConnected only when
 * EstablishConnection succeeds and false otherwise.
 */
namespace ContourDriver.Onyx.Services
{
    public static class DiscoverOnyxMeter
    {
        public static bool IsOnyxConnected()
        {
            var onyxMeter = OnyxMeter.Instance;
            if (onyxMeter.EstablishConnection())
                return onyxMeter.IsConnected;
            return false;
        }
    }
}
