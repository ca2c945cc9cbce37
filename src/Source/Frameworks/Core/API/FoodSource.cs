/*
 * A food container whose maximum capacity is the fixed number given when it is built.
 */
namespace Core.API
{
    public class FoodSource : FoodContainer
    {
        private int capacity;

        public FoodSource(string name, int capacity) : base(name)
        {
            this.capacity = capacity;
        }

        public override int GetMaximumCapacity()
        {
            return capacity;
        }
    }
}
