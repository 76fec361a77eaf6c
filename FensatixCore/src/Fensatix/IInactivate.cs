/*
 * Contract for objects that can be switched between active and inactive, each change done
 * asynchronously.
 */
using System.Threading.Tasks;

namespace Fensatix
{
    public interface IInactivate
    {
        bool IsInactive { get; set; }
        bool Active { get; }

        Task ActivateAsync(string queryString);
        Task InActivateAsync(string queryString);
    }
}
