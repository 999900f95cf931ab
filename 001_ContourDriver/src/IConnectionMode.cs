/*
 * Contract for a mode that starts on a given serial port and later terminates.
 */
using System.IO.Ports;

namespace ContourDriver
{
    public interface IConnectionMode
    {
        void Initialize(SerialPort port);       
        void Terminate();
    }
}
