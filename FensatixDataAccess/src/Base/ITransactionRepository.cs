/*
 * Repository contract built around entities: update takes the original and the new entity, and
 * delete takes the entity itself.
 */
using Microsoft.Data.SqlClient;
using Fensatix.Core;

namespace Fensatix.DataAccess.Base; 

public interface ITransactionRepository<T> where T : class
{
    Task<FensatixResponse> SaveAsync(T entity);
    Task<FensatixResponse> UpdateAsync(T originalEntity, T newEntity);
    Task<FensatixResponse> DeleteAsync(T entity);
}
