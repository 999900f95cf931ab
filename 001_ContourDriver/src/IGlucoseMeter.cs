/*
 * Contract to connect to a meter, reporting success as a bool, and to disconnect.
 */
namespace ContourDriver
{
    public interface IGlucoseMeter
    {
        bool EstablishConnection();

        void Disconnect();
    }
}
