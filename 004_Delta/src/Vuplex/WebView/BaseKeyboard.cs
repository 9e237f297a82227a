using System;
using UnityEngine;

namespace Vuplex.WebView {

    /// <summary>
    /// The abstract base class for keyboards.
    /// </summary>
    public abstract partial class BaseKeyboard : MonoBehaviour {

        /// <summary>
        /// Called when the user selects a key on the keyboard.
        /// </summary>
        public event EventHandler<EventArgs<string>> InputReceived;

        /// <summary>
        /// Event called when the keyboard has been initialized.
        /// </summary>
        public event EventHandler Initialized;

        /// <summary>
        /// Serialized so Unity keeps the assigned prefab reference across scene saves and loads,
        /// but hidden from the Inspector so it is not edited by hand.
        /// </summary>
        [SerializeField, HideInInspector]
        protected BaseWebViewPrefab _webViewPrefab;
    }
}
