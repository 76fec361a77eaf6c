using Microsoft.Data.SqlClient;
using Fensatix.Core;

namespace Fensatix.DataAccess.Base; 

public interface ITransactionRepository<T> where T : class
{
    /// <summary>
    /// Static abstract member: callers retrieve through the type, not an instance.
    /// </summary>
    static abstract Task<T> RetrieveAsync(int id);
    Task<FensatixResponse> SaveAsync(T entity);
    /// <summary>
    /// Update receives both versions so the change between them can be applied.
    /// </summary>
    Task<FensatixResponse> UpdateAsync(T originalEntity, T newEntity);
    Task<FensatixResponse> DeleteAsync(T entity);
}
