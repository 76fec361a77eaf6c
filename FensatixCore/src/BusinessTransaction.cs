/*
 * Abstract base for dated monetary transactions: it adds a transaction date, a total, a location
 * and a type description to BusinessObject's change notification. Subclasses supply the
 * counterparty, the type name, the pending flag and the status. Transactions sort by Created, not
 * by TransactionDate.
 */
using System;

namespace Fensatix.Core;

public abstract class BusinessTransaction : BusinessObject, IBusinessTransaction, IComparable<BusinessTransaction>
{
    protected DateTime  transactionDate = DateTime.Today;
    protected decimal   totalAmount;
    /// <summary>
    /// An identifier to what a first time user (Cachier) was using aka App Session
    /// </summary>
    public int sessionID;
    protected IBusinessLocation location;
    protected TransactionTypeInfo typeInfo;
    public DateTime TransactionDate
    {
        get => transactionDate;
        set => SetProperty(value, ref transactionDate);
    }
    
    public virtual IBusinessLocation Location
    {
        get => location;
        set => SetProperty(value, ref location);
    }

    public abstract INamedBusinessObject Party { get; }

    public virtual decimal TotalAmount
    {
        get => totalAmount;
        set => SetProperty(value, ref totalAmount);
    }

    public abstract string TypeName { get; }

    public TransactionTypeInfo TypeInfo
    {
        get => typeInfo;
        set => SetProperty(value, ref typeInfo);
    }

    public abstract bool IsPending { get; }

    public abstract string TransactionStatus { get; }

    /// <summary>
    /// A null other sorts before this instance. Otherwise ordering follows Created alone, so two
    /// transactions created at the same instant compare as 0 whatever their IDs or dates.
    /// </summary>
    public int CompareTo(BusinessTransaction other)
    {
        if(other == null)
            return 1;
        return Created.CompareTo(other.Created);
    }
}
