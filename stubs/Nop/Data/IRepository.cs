// Stand-in for nopCommerce's Nop.Data.IRepository<T>: reading and writing one entity type.
using System.Linq.Expressions;
using Nop.Core;

namespace Nop.Data;

/// <summary>
/// Represents an entity repository
/// </summary>
/// <typeparam name="TEntity">Entity type</typeparam>
public partial interface IRepository<TEntity> where TEntity : BaseEntity
{
    #region Methods

    /// <summary>
    /// Get the entity entry
    /// </summary>
    /// <param name="id">Entity entry identifier</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the entity entry, or null</returns>
    Task<TEntity> GetByIdAsync(int? id);

    /// <summary>
    /// Get entity entries by identifiers
    /// </summary>
    /// <param name="ids">Entity entry identifiers</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the entity entries, in the order of the identifiers</returns>
    Task<IList<TEntity>> GetByIdsAsync(IList<int> ids);

    /// <summary>
    /// Get all entity entries
    /// </summary>
    /// <param name="func">Function to select entries</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the entity entries</returns>
    Task<IList<TEntity>> GetAllAsync(Func<IQueryable<TEntity>, IQueryable<TEntity>> func = null);

    /// <summary>
    /// Get paged list of all entity entries
    /// </summary>
    /// <param name="func">Function to select entries</param>
    /// <param name="pageIndex">Page index</param>
    /// <param name="pageSize">Page size</param>
    /// <param name="getOnlyTotalCount">Whether to get only the total number of entries without actually loading data</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the paged list of entity entries</returns>
    Task<IPagedList<TEntity>> GetAllPagedAsync(Func<IQueryable<TEntity>, IQueryable<TEntity>> func = null,
        int pageIndex = 0, int pageSize = int.MaxValue, bool getOnlyTotalCount = false);

    /// <summary>
    /// Insert the entity entry
    /// </summary>
    /// <param name="entity">Entity entry; its Id is set</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task InsertAsync(TEntity entity);

    /// <summary>
    /// Insert entity entries
    /// </summary>
    /// <param name="entities">Entity entries; their Ids are set</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task InsertAsync(IList<TEntity> entities);

    /// <summary>
    /// Update the entity entry
    /// </summary>
    /// <param name="entity">Entity entry</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task UpdateAsync(TEntity entity);

    /// <summary>
    /// Delete the entity entry
    /// </summary>
    /// <param name="entity">Entity entry</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task DeleteAsync(TEntity entity);

    /// <summary>
    /// Delete entity entries by the passed predicate
    /// </summary>
    /// <param name="predicate">A function to test each element for a condition</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the number of deleted records</returns>
    Task<int> DeleteAsync(Expression<Func<TEntity, bool>> predicate);

    #endregion

    #region Properties

    /// <summary>
    /// Gets a table: all rows, queried in memory
    /// </summary>
    IQueryable<TEntity> Table { get; }

    #endregion
}
