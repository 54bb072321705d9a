/*
 * Holds search flags that DisplayConnector copies into the discovery dialog and back after a
 * successful connection.
 */
using Quabera;

namespace FenveLix
{
    public class Discover
    {
        public bool Serial = false;
        public bool Usb = true;
        public bool BluetoothDefaultIn= false;
        public bool BluetoothIn = false;
        public bool BluetoothOut = true;
        public bool Network = true;
    }
}
