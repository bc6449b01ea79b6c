/*
 * IResourceController declares acquire and release by string id, with an optional limit and
 * decrement amount. IResourceControllerDefinition declares a counter with a limit check and reset.
 */
namespace Integrate.SharedFunctions
{
    public interface IResourceController
    {
        bool Attempt(string id, int limit = 0);
        void Release(string id, int decrementBy = 0);
        void ReleaseAll(string id);
    }

    public interface IResourceControllerDefinition
    {
        int CurrentCount { get; }
        void DecrementCount();
        void DecrementCount(int count);
        void IncrementCount();
        bool LimitReached();
        void Reset();
    }
}
