// Stand-in for the ManagedNativeWifi library: the identity of a Wi-Fi interface.
using System;

namespace ManagedNativeWifi
{
    /// <summary>
    /// A Wi-Fi interface.
    /// </summary>
    public class InterfaceInfo
    {
        /// <summary>
        /// Creates the interface with the given id.
        /// </summary>
        public InterfaceInfo(Guid id)
        {
            Id = id;
        }

        /// <summary>The interface's id.</summary>
        public Guid Id { get; }
    }
}
