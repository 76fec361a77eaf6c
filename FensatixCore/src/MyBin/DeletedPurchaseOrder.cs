/*
 * A purchase order marked as deleted, built unchanged through the PurchaseOrder constructor and
 * extended with the deleter's name, ID and deletion time for IDeletedBusinessTransaction.
 */
using System;

namespace Fensatix.Core.MyBin
{
    public class DeletedPurchaseOrder : PurchaseOrder, IDeletedBusinessTransaction
    {
        public string DeletedByName { get; set; }
        public int DeletedByID { get; set; }
        public DateTime DeletedOn { get; set; }

        public DeletedPurchaseOrder(Supplier supplier, int createdBy, BusinessLocation location, string deletedByName, int deletedByID, DateTime deletedOn) : base(supplier, createdBy, location)
        {
            DeletedByName = deletedByName;
            DeletedByID = deletedByID;
            DeletedOn = deletedOn;
        }
    }
}
