using UnityEngine;

namespace EvoChat
{
    /// <summary>
    /// Pooled component that shows one chat message line.
    /// </summary>
    public interface IEvoChatLineComponent
    {
        IEvoChatLineComponent IInstance(Transform parent);

        void SetData(EvoChatLine item);

        void Free(Transform parent);
    }
}
