/*
 * Supplier returns marked as deleted: the ReturnsOut constructor builds the return, after which
 * the deleter's name, ID and deletion time are stored for IDeletedBusinessTransaction.
 */
using System;

namespace Fensatix.Core.MyBin
{
    public class DeletedReturnsOut : ReturnsOut, IDeletedBusinessTransaction
    {
        public DeletedReturnsOut(Supplier supplier, int createdBy, BusinessLocation location, string deletedByName, int deletedByID, DateTime deletedOn) : base(supplier, createdBy, location)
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
