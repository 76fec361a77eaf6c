/*
 * Plain data holder summarising a business transaction by id, type name, party name, total and
 * creation time, all set by the constructor and mutable afterwards.
 */
using System;

namespace Fensatix.Core
{
    public class MinimalBusinessTransaction
    {
        public MinimalBusinessTransaction(int id, string typeName, string partyName, decimal totalAmount, DateTime created)
        {
            ID = id;
            TypeName = typeName;
            PartyName = partyName;
            TotalAmount = totalAmount;
            Created = created;
        }

        public int ID { get; set; }
        public string TypeName { get; set; } 
        public string PartyName { get; set; }
        /// <summary>
        /// Decimal stores base-10 amounts exactly, so totals avoid binary floating-point rounding.
        /// </summary>
        public decimal TotalAmount { get; set; }
        public DateTime Created { get; set; }
    }
}
