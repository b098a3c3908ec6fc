// Stand-in for nopCommerce's Nop.Services.Security.IPermissionService: permission records and access checks.
using Nop.Core.Domain.Security;

namespace Nop.Services.Security;

/// <summary>
/// Permission service interface
/// </summary>
public partial interface IPermissionService
{
    /// <summary>
    /// Authorize permission
    /// </summary>
    /// <param name="permissionSystemName">Permission record system name</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains true - authorized; otherwise, false</returns>
    Task<bool> AuthorizeAsync(string permissionSystemName);

    /// <summary>
    /// Gets a permission record by system name
    /// </summary>
    /// <param name="systemName">Permission system name</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the permission record, or null</returns>
    Task<PermissionRecord> GetPermissionRecordBySystemNameAsync(string systemName);

    /// <summary>
    /// Inserts a permission record
    /// </summary>
    /// <param name="permission">Permission record</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task InsertPermissionRecordAsync(PermissionRecord permission);

    /// <summary>
    /// Deletes a permission record
    /// </summary>
    /// <param name="permission">Permission record</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task DeletePermissionRecordAsync(PermissionRecord permission);
}
