/*
 * Defines an id-based repository contract and an abstract SQL Server base that leaves every
 * operation to subclasses. The base adds a MapFromReader hook for building an entity from a
 * SqlDataReader row.
 */
using Microsoft.Data.SqlClient;
using Fensatix.Core;

namespace Fensatix.DataAccess.Base;
public interface IRepository<T>
    where T : class
{
    Task<T> RetrieveAsync(int id);
    Task<FensatixResponse> SaveAsync(T entity);
    Task<FensatixResponse> UpdateAsync(T entity);
    Task<FensatixResponse> DeleteAsync(int id);
}
public abstract class SqlRepository<T> : IRepository<T>
    where T : class
{
    public abstract Task<T> RetrieveAsync(int id);

    public abstract Task<FensatixResponse> SaveAsync(T entity);
    public abstract Task<FensatixResponse> UpdateAsync(T entity);
    public abstract Task<FensatixResponse> DeleteAsync(int id);
    protected abstract Task<T> MapFromReader(SqlDataReader reader);
}
