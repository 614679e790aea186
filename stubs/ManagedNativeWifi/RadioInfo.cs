// Stand-in for the ManagedNativeWifi library: the radio state of a Wi-Fi interface.
using System.Collections.Generic;

namespace ManagedNativeWifi
{
    /// <summary>
    /// The radio state of an interface, one set per radio.
    /// </summary>
    public class RadioInfo
    {
        /// <summary>
        /// Creates the state from its radio sets.
        /// </summary>
        public RadioInfo(IReadOnlyList<RadioSet> radioSets)
        {
            RadioSets = radioSets;
        }

        /// <summary>The radio sets.</summary>
        public IReadOnlyList<RadioSet> RadioSets { get; }
    }

    /// <summary>
    /// The state of one radio.
    /// </summary>
    public class RadioSet
    {
        /// <summary>
        /// Creates the state.
        /// </summary>
        public RadioSet(bool? on)
        {
            On = on;
        }

        /// <summary>Whether the radio is on; null when not known.</summary>
        public bool? On { get; }
    }
}
