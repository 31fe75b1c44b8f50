// Stand-in for 32feet.NET's InTheHand.Net.Bluetooth: there is no radio here, so the phone's
// radio is a mode kept in memory.
using System;

namespace InTheHand.Net.Bluetooth
{
    public enum RadioMode
    {
        PowerOff,
        Connectable,
        Discoverable
    }

    public class BluetoothRadio
    {
        private static readonly BluetoothRadio primary = new BluetoothRadio();
        private RadioMode mode;

        /// <summary>
        /// Raised when the radio goes down; the Bluetooth listeners stop on it.
        /// </summary>
        internal event Action PoweredOff;

        public static BluetoothRadio PrimaryRadio
        {
            get { return primary; }
        }

        public RadioMode Mode
        {
            get { return mode; }
            set
            {
                mode = value;
                Action poweredOff = PoweredOff;
                if (value == RadioMode.PowerOff && poweredOff != null)
                    poweredOff();
            }
        }
    }
}
