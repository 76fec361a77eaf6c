/*
 * A deleted record whose base is Adjustment, built from an Expense through that constructor, then
 * carrying the deleter's name, ID and deletion time for IDeletedBusinessTransaction.
 */
using System;

namespace Fensatix.Core.MyBin
{
    public class DeletedWriteOff : Adjustment, IDeletedBusinessTransaction
    {
        public DeletedWriteOff(Expense expense, int createdBy, BusinessLocation location, string deletedByName, int deletedByID, DateTime deletedOn) : base(expense, createdBy, location)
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
