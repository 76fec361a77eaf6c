/*
 * An inventory transfer marked as deleted: the InventoryTransfer constructor builds the transfer
 * from unchanged arguments, then the deleter's name, ID and deletion time are stored, and together
 * with inherited members these fill IDeletedBusinessTransaction.
 */
using System;

namespace Fensatix.Core.MyBin
{
    public class DeletedInventoryTransfer : InventoryTransfer, IDeletedBusinessTransaction
    {
        public DeletedInventoryTransfer(IBusinessLocation fromlocation, IBusinessLocation toLocation, int createdBy, BusinessLocation location, string deletedByName, int deletedByID, DateTime deletedOn)
            : base(fromlocation, toLocation, createdBy, location)
        {
            DeletedByName = deletedByName;
            DeletedByID = deletedByID;
            DeletedOn = deletedOn;
        }

        public string DeletedByName { get; set; }
        public int DeletedByID { get; set; }
        public DateTime DeletedOn { get; set; }
    }
}
