/*
 * Counts concurrent uses per string id against a limit. Attempt claims a slot, creating the id's
 * entry on first use, and Release or ReleaseAll give slots back. Under the default retention
 * policy, an id whose count returns to zero is dropped, so its next Attempt creates a fresh entry
 * that can take a new limit.
 */
using System.Collections.Generic;
using System.Linq;

namespace Integrate.SharedFunctions
{
    public class ResourceController : IResourceController
    {
        private List<ResourceControllerDefinition> _resourceControllerDefinitions;
        private bool _retainIdleResources;
        private readonly int _defaultRequestLimit = 3;

        public ResourceController()
        {
            _resourceControllerDefinitions = new List<ResourceControllerDefinition>();
        }

        public void SetRetentionPolicy(bool retainIdleResources)
        {
            _retainIdleResources = retainIdleResources;
        }

        /// <summary>
        /// The limit applies only when the entry is created, and later calls' limit is ignored.
        /// With the default of 3, three calls return true and the fourth returns false without
        /// changing the count.
        /// </summary>
        public bool Attempt(string id, int limit = 0)
        {
            var resource = _resourceControllerDefinitions.FirstOrDefault(def => def.Id == id);

            if (resource == null)
            {
                resource = Add(id, limit > 0 ? limit : _defaultRequestLimit);
            }

            if (resource.LimitReached())
            {
                return false; // Limit has been reached, return false so the request cannot continue.
            }

            resource.IncrementCount();
            return true;
        }

        public void Release(string id, int decrementBy = 0)
        {
            var resource = _resourceControllerDefinitions.FirstOrDefault(def => def.Id == id);

            if (resource == null)
            {
                return;
            }

            // A value of 0 releases one slot; any other value is subtracted as given, with no
            // floor at zero.
            if (decrementBy == 0)
            {
                resource.DecrementCount();
            }
            else
            {
                resource.DecrementCount(decrementBy);
            }
            

            // The entry is removed only when the count is exactly 0.
            if (!_retainIdleResources && resource.CurrentCount == 0)
            {
                Remove(id);
            }
        }

        public void ReleaseAll(string id)
        {
            var resource = _resourceControllerDefinitions.FirstOrDefault(def => def.Id == id);

            if (resource == null)
            {
                return;
            }

            resource.Reset();
            if (!_retainIdleResources)
            {
                Remove(id);
            }
        }

        private ResourceControllerDefinition Add(string id, int limit)
        {
            var resource =  new ResourceControllerDefinition(id, (limit > 0) ? limit : _defaultRequestLimit);
            _resourceControllerDefinitions.Add(resource);
            return resource;
        }

        private void Remove(string id)
        {
            // Builds a new list rather than removing in place.
            _resourceControllerDefinitions = _resourceControllerDefinitions.Where(def => def.Id != id).ToList();
        }
    }
}
