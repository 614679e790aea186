// Stand-in for the ManagedNativeWifi library: one simulated Wi-Fi interface whose radio can be switched.
using System;
using System.Collections.Generic;

namespace ManagedNativeWifi
{
    /// <summary>
    /// Wi-Fi functions over one simulated interface; its radio starts switched on.
    /// </summary>
    public static class NativeWifi
    {
        private static readonly InterfaceInfo _interface = new InterfaceInfo(new Guid("5d1f6a3e-8f0b-4c61-9a4e-2b7c0e9d4f11"));
        private static volatile bool _radioOn = true;

        /// <summary>
        /// Lists the Wi-Fi interfaces.
        /// </summary>
        public static IEnumerable<InterfaceInfo> EnumerateInterfaces()
        {
            return new[] { _interface };
        }

        /// <summary>
        /// Returns the radio state of the interface, or null for an unknown id.
        /// </summary>
        public static RadioInfo GetInterfaceRadio(Guid interfaceId)
        {
            return interfaceId == _interface.Id ? new RadioInfo(new[] { new RadioSet(_radioOn) }) : null;
        }

        /// <summary>
        /// Switches the interface's radio on; false for an unknown id.
        /// </summary>
        public static bool TurnOnInterfaceRadio(Guid interfaceId)
        {
            return SetRadio(interfaceId, true);
        }

        /// <summary>
        /// Switches the interface's radio off; false for an unknown id.
        /// </summary>
        public static bool TurnOffInterfaceRadio(Guid interfaceId)
        {
            return SetRadio(interfaceId, false);
        }

        private static bool SetRadio(Guid interfaceId, bool on)
        {
            if (interfaceId != _interface.Id)
            {
                return false;
            }
            _radioOn = on;
            return true;
        }
    }
}
