// Stand-in for Master Audio (DarkTonic.MasterAudio): keeps which sound groups and playlists are playing; plays nothing.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public static class MasterAudio
    {
        private static readonly HashSet<string> s_playingGroups = new HashSet<string>();
        private static readonly Dictionary<string, string> s_playlists = new Dictionary<string, string>();
        private static readonly List<ICustomEventReceiver> s_receivers = new List<ICustomEventReceiver>();

        // A sound group keeps playing until it is stopped: the stand-in knows no clip lengths.
        public static bool PlaySoundAndForget(string sType, float volumePercentage = 1f, float? pitch = null,
            float delaySoundTime = 0f, string variationName = null)
        {
            if (string.IsNullOrEmpty(sType)) return false;
            // Any non-empty name counts as playing and returns true, even one no group has, for
            // which Master Audio finds no group and plays nothing. Volume, pitch, delay and
            // variation are ignored.
            s_playingGroups.Add(sType);
            return true;
        }

        public static bool IsSoundGroupPlaying(string sType) => sType != null && s_playingGroups.Contains(sType);
        public static void StopAllOfSound(string sType) => s_playingGroups.Remove(sType ?? string.Empty);

        private static readonly Dictionary<string, string> s_songStartedEvents = new Dictionary<string, string>();

        // A playlist set up (in its scene) to raise a custom event when its song starts.
        public static void SetSongStartedCustomEvent(string playlistName, string customEventName) => s_songStartedEvents[playlistName] = customEventName;

        public static void ChangePlaylistByName(string playlistControllerName, string playlistName, bool start = true)
        {
            if (start) s_playlists[playlistControllerName] = playlistName;
            else s_playlists.Remove(playlistControllerName);
            if (start && s_songStartedEvents.TryGetValue(playlistName, out string customEvent)) FireCustomEvent(customEvent, null);
        }

        public static void StopPlaylist(string playlistControllerName) => s_playlists.Remove(playlistControllerName);

        public static void AddCustomEventReceiver(ICustomEventReceiver receiver, Transform receiverTrans)
        {
            if (!s_receivers.Contains(receiver)) s_receivers.Add(receiver);
        }

        public static void RemoveCustomEventReceiver(ICustomEventReceiver receiver) => s_receivers.Remove(receiver);

        public static void FireCustomEvent(string customEventName, Transform originObject)
        {
            foreach (ICustomEventReceiver r in s_receivers.ToArray())
                if (r.SubscribesToEvent(customEventName))
                    r.ReceiveEvent(customEventName, originObject != null ? originObject.position : Vector3.zero);
        }
    }

    public interface ICustomEventReceiver
    {
        void CheckForIllegalCustomEvents();
        void ReceiveEvent(string customEventName, Vector3 originPoint);
        bool SubscribesToEvent(string customEventName);
        void RegisterReceiver();
        void UnregisterReceiver();
        IList<AudioEventGroup> GetAllEvents();
    }

    public class AudioEventGroup
    {
        public string customEventName = string.Empty;
    }
}
