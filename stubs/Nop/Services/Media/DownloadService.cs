// Stand-in for nopCommerce's Nop.Services.Media.DownloadService: Download rows.
using Nop.Core.Domain.Media;
using Nop.Data;

namespace Nop.Services.Media;

/// <summary>
/// Download service
/// </summary>
public partial class DownloadService : IDownloadService
{
    #region Fields

    private readonly IRepository<Download> _downloadRepository;

    #endregion

    #region Ctor

    public DownloadService(IRepository<Download> downloadRepository)
    {
        _downloadRepository = downloadRepository;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets a download
    /// </summary>
    /// <param name="downloadId">Download identifier</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the download, or null</returns>
    public virtual async Task<Download> GetDownloadByIdAsync(int downloadId)
    {
        return await _downloadRepository.GetByIdAsync(downloadId);
    }

    /// <summary>
    /// Inserts a download
    /// </summary>
    /// <param name="download">Download</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task InsertDownloadAsync(Download download)
    {
        await _downloadRepository.InsertAsync(download);
    }

    #endregion
}
