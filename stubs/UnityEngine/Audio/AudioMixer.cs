// Stand-in for UnityEngine.Audio.AudioMixer: exposed parameters kept by name.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> _parameters = new Dictionary<string, float>();

        /// <summary>
        /// Accepts any name and returns true; Unity returns false for an unexposed parameter.
        /// </summary>
        public bool SetFloat(string name, float value) { _parameters[name] = value; return true; }
        public bool GetFloat(string name, out float value) => _parameters.TryGetValue(name, out value);
    }
}
