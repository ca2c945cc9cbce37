// Stand-in for Firebase Cloud Messaging (Firebase.Messaging): hands each TokenReceived subscriber this device's registration token; no messages arrive.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Firebase.Messaging
{
    public sealed class FirebaseMessage
    {
        public IDictionary<string, string> Data { get; set; } = new Dictionary<string, string>();
    }

    public sealed class TokenReceivedEventArgs : EventArgs
    {
        public TokenReceivedEventArgs(string token) => Token = token;
        public string Token { get; }
    }

    public sealed class MessageReceivedEventArgs : EventArgs
    {
        public MessageReceivedEventArgs(FirebaseMessage message) => Message = message;
        public FirebaseMessage Message { get; }
    }

    public static class FirebaseMessaging
    {
        private const string TOKEN_KEY = "firebase.messaging.token";

        private static readonly List<EventHandler<TokenReceivedEventArgs>> s_waiting = new List<EventHandler<TokenReceivedEventArgs>>();
        private static FirebaseHandler s_handler;

        // Firebase's callback object: delivers on the main thread, in the frame after the subscription, as the SDK does.
        private sealed class FirebaseHandler : MonoBehaviour
        {
            private void Update()
            {
                foreach (EventHandler<TokenReceivedEventArgs> handler in s_waiting.ToArray())
                {
                    s_waiting.Remove(handler);
                    handler(null, new TokenReceivedEventArgs(Token));
                }
            }
        }

        /// <summary>This app's registration token on this device: made at its first registration and kept in its data (as the
        /// device id is), "instance id:registration".</summary>
        private static string Token
        {
            get
            {
                if (!PlayerPrefs.HasKey(TOKEN_KEY))
                    PlayerPrefs.SetString(TOKEN_KEY, SystemInfo.deviceUniqueIdentifier.Substring(16) + ":" + Guid.NewGuid().ToString("N"));
                return PlayerPrefs.GetString(TOKEN_KEY);
            }
        }

        public static event EventHandler<TokenReceivedEventArgs> TokenReceived
        {
            add
            {
                s_waiting.Add(value);
                if (!s_handler)
                {
                    GameObject go = new GameObject("FirebaseHandler");
                    UnityEngine.Object.DontDestroyOnLoad(go);
                    s_handler = go.AddComponent<FirebaseHandler>();
                }
            }
            remove => s_waiting.Remove(value);
        }

        // No message is sent to this device.
        public static event EventHandler<MessageReceivedEventArgs> MessageReceived { add { } remove { } }
    }
}
