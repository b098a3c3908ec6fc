// Stand-in for nopCommerce's Nop.Services.Security.PermissionService: the current customer (the admin) holds every standard and installed permission.
using Nop.Core.Domain.Security;
using Nop.Data;

namespace Nop.Services.Security;

/// <summary>
/// Permission service
/// </summary>
public partial class PermissionService : IPermissionService
{
    #region Fields

    private readonly IRepository<PermissionRecord> _permissionRecordRepository;

    #endregion

    #region Ctor

    public PermissionService(IRepository<PermissionRecord> permissionRecordRepository)
    {
        _permissionRecordRepository = permissionRecordRepository;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Authorize permission: the admin holds every standard permission and every installed permission record
    /// </summary>
    /// <param name="permissionSystemName">Permission record system name</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains true - authorized; otherwise, false</returns>
    public virtual async Task<bool> AuthorizeAsync(string permissionSystemName)
    {
        if (string.IsNullOrEmpty(permissionSystemName))
            return false;

        if (StandardPermission.GetAllSystemNames().Contains(permissionSystemName, StringComparer.InvariantCultureIgnoreCase))
            return true;

        return await GetPermissionRecordBySystemNameAsync(permissionSystemName) != null;
    }

    /// <summary>
    /// Gets a permission record by system name
    /// </summary>
    /// <param name="systemName">Permission system name</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the permission record, or null</returns>
    public virtual async Task<PermissionRecord> GetPermissionRecordBySystemNameAsync(string systemName)
    {
        if (string.IsNullOrWhiteSpace(systemName))
            return null;

        var records = await _permissionRecordRepository.GetAllAsync(query =>
            query.Where(record => string.Equals(record.SystemName, systemName, StringComparison.InvariantCultureIgnoreCase)).OrderBy(record => record.Id));

        return records.FirstOrDefault();
    }

    /// <summary>
    /// Inserts a permission record
    /// </summary>
    /// <param name="permission">Permission record</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task InsertPermissionRecordAsync(PermissionRecord permission)
    {
        await _permissionRecordRepository.InsertAsync(permission);
    }

    /// <summary>
    /// Deletes a permission record
    /// </summary>
    /// <param name="permission">Permission record</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task DeletePermissionRecordAsync(PermissionRecord permission)
    {
        await _permissionRecordRepository.DeleteAsync(permission);
    }

    #endregion
}
