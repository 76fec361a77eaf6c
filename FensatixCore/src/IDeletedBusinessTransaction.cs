/*
 * A deleted transaction's identity, party, total and type name, plus who deleted it, by name and
 * ID, and when.
 */
using System;

namespace Fensatix.Core
{
    public interface IDeletedBusinessTransaction
    {
        int ID { get; set; }
        INamedBusinessObject Party { get; }
        decimal TotalAmount { get; set; }
        string TypeName { get; }

        string DeletedByName { get; set; }
        int DeletedByID { get; set; }
        DateTime DeletedOn { get; set; }
    }
}
