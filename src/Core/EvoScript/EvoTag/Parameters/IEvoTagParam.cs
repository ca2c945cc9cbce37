using Core.API;

namespace Core.EvoScript
{
    /// <summary>
    /// Parameters handed to the instructions of an invoked tag.
    /// </summary>
    public interface IEvoTagParam
    {
        string tagName { get; set; }

        ISpecies species { get; set; }
    }
}
