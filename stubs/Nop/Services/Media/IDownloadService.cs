// Stand-in for nopCommerce's Nop.Services.Media.IDownloadService: stored files.
using Nop.Core.Domain.Media;

namespace Nop.Services.Media;

/// <summary>
/// Download service interface
/// </summary>
public partial interface IDownloadService
{
    /// <summary>
    /// Gets a download
    /// </summary>
    /// <param name="downloadId">Download identifier</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the download, or null</returns>
    Task<Download> GetDownloadByIdAsync(int downloadId);

    /// <summary>
    /// Inserts a download
    /// </summary>
    /// <param name="download">Download</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task InsertDownloadAsync(Download download);
}
