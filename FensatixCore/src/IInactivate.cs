/*
 * Contract for objects switched between active and inactive states, with asynchronous switches
 * that each take a query string.
 */
using System.Threading.Tasks;

namespace Fensatix.Core
{
    public interface IInactivate
    {
        bool IsInactive { get; set; }
        bool Active { get; }
        Task ActivateAsync(string queryString);
        Task InActivateAsync(string queryString);
    }
}
