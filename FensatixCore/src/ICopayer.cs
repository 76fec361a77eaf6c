/*
 * A named, deactivatable party that shares costs, listing covered items with balances and
 * asynchronously returning its coverage for a saleable item.
 */
using System.Threading.Tasks;
using System.ComponentModel;

namespace Fensatix.Core
{
    public interface ICopayer : IBusinessObject, INamedBusinessObject, IInactivate
    {
        BindingList<ICopayment> ItemsCovered { get; }
        decimal CurrentBalance { get; }
        decimal OpeningBalance { get; set; }
        Task<ICopayment> Covers(ISaleable item);
    }
}
