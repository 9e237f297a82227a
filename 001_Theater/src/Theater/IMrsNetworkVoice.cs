using UnityEngine;

namespace Theater
{
    /// <summary>
    /// Lets voice transmission and reception be switched on separately. The Is* properties report
    /// the current state.
    /// </summary>
    public interface IMrsNetworkVoice
    {
        /// <summary>
        /// get current average amplitude
        /// </summary>
        float CurrentAvgAmp { get; }
        
        /// <summary>
        /// get or set transmit
        /// </summary>
        bool Transmit { get; set; }

        /// <summary>
        /// get is transmitting
        /// </summary>
        bool IsTransmitting { get; }

        /// <summary>
        /// get or set receivable
        /// </summary>
        bool Receivable { get; set; }

        /// <summary>
        /// get is receiveing
        /// </summary>
        bool IsReceivable { get; }
    }
}
