using UnityEngine;

namespace EvoChat
{
    /// <summary>
    /// Pooled component that shows one entry of the chat partner list.
    /// </summary>
    public interface IEvoChatSelectLineComponent
    {
        IEvoChatSelectLineComponent IInstance(Transform parent);

        void SetData(EvoChatSelectLine item);

        void Free(Transform parent);
    }
}
