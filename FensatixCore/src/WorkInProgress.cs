/*
 * Inventory subclass whose constructor forwards product, creator, location and shelf to the base
 * Inventory constructor.
 */
using System;

namespace Fensatix.Core
{
    public class WorkInProgress:Inventory
    {
        public WorkInProgress(Product product, int createdBy, BusinessLocation _location, string shelf) : base(product, createdBy, _location, shelf)
        {
            throw new Exception("Jordan Sample");
        }
    }
}
