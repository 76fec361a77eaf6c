/*
 * A purchase marked as deleted, built through the Purchase constructor, then carrying the
 * deleter's name, ID and deletion time that IDeletedBusinessTransaction exposes.
 */
using System;

namespace Fensatix.Core.MyBin
{
    public class DeletedPurchase : Purchase, IDeletedBusinessTransaction
    {
        public string DeletedByName { get; set; }
        public int DeletedByID { get; set; }
        public DateTime DeletedOn { get; set; }

        public DeletedPurchase(Supplier supplier, int createdBy, BusinessLocation location, string deletedByName, int deletedByID, DateTime deletedOn) : base(supplier, createdBy, location)
        {
            DeletedByName = deletedByName;
            DeletedByID = deletedByID;
            DeletedOn = deletedOn;
        }
    }
}
