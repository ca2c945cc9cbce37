/*
 * Food store contract: add, remove, amounts, capacities, fullness and name.
 */
namespace Core.API
{
    public interface IFoodContainer
    {
        bool IsFull();
        bool IsEmpty();
        void AddFood(int quantity);
        int GetFood();
        int GetCurrentCapacity();
        int GetMaximumCapacity();
        bool RemoveFood(int quantity);
        string GetName();
    }
}
