/*
 * A sale marked as deleted: the Sale constructor builds it from the client, creator and location,
 * then the deleter's name, ID and deletion time are recorded.
 */
using System;

namespace Fensatix.Core.MyBin
{
    public class DeletedSale : Sale, IDeletedBusinessTransaction
    {
        public DeletedSale(Client client, int createdBy, BusinessLocation location, string deletedByName, int deletedByID, DateTime deletedOn) : base(client, createdBy, location)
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
