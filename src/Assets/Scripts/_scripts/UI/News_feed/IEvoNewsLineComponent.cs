using UnityEngine;

namespace EvoNews
{
    /// <summary>
    /// Pooled component that shows one Evo News line.
    /// </summary>
    public interface IEvoNewsLineComponent
    {
        IEvoNewsLineComponent IInstance(Transform parent);

        void SetData(EvoNewsLine item);

        void Free(Transform parent);
    }
}
