/*
 * Holds one id's fixed limit and current count. The count changes only through the increment,
 * decrement and reset methods, none of which checks bounds. LimitReached is true once the count
 * reaches or passes the limit, e.g. limit 3 with count 3.
 */
namespace Integrate.SharedFunctions
{
    public class ResourceControllerDefinition : IResourceControllerDefinition
    {
        public readonly string Id;
        public readonly int Limit;
        public int CurrentCount { get; private set; }

        public ResourceControllerDefinition(string id, int limit)
        {
            Id = id;
            Limit = limit;
            CurrentCount = 0;
        }

        public void IncrementCount()
        {
            CurrentCount++;
        }

        public void DecrementCount()
        {
            CurrentCount--;
        }

        public void DecrementCount(int count)
        {
            CurrentCount -= count;
        }

        public void Reset()
        {
            CurrentCount = 0;
        }

        public bool LimitReached()
        {
            return CurrentCount >= Limit;
        }
    }
}
