/*
 * Writes timestamped debug messages to one log file and lets callers clear it, read its bytes or
 * get its path. Each instance decides only whether its own messages are written, while the file
 * path, its cache and the lock are static and shared by all instances. Writing, clearing and
 * reading each take the shared semaphore first, so they never overlap on the file. Writes and
 * reads swallow every exception, and reads report a missing or unreadable file as null.
 */
using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Misc.LexwareOffice.Logger;

public class ZENDATRALogger
{
    /// <summary>
    /// 10 * 1024 * 1024 = 10,485,760 bytes; once the file grows past this, the next write deletes
    /// it first, so the log restarts instead of growing without bound.
    /// </summary>
    private const long MaxLogFileSizeBytes = 10 * 1024 * 1024; // 10 MB
    /// <summary>
    /// One permit shared by all instances, so every write, clear and read on the single file runs
    /// one at a time.
    /// </summary>
    private static readonly SemaphoreSlim _semaphore = new(1, 1);
    private readonly bool _showDebugInfo;
    /// <summary>
    /// Resolved on first use and then reused by every instance for the rest of the process.
    /// </summary>
    private static string _logFilePath;

    public ZENDATRALogger(bool showDebugInfo = false)
    {
        _showDebugInfo = showDebugInfo;
    }

    private static string GetLogFileFullPath()
    {
        if (_logFilePath == null)
        {
            // Removing PluginData.SystemName from PluginLog.SystemName gives the file name; if
            // nothing is left, the class name plus ".log" is used instead.
            var fileName = PluginLog.SystemName.Replace(PluginData.SystemName, "");
            if (fileName.Length == 0)
                fileName = $"{nameof(ZENDATRALogger)}.log";

            _logFilePath = EngineContext.Current.Resolve<INopFileProvider>()
                .MapPath($"~/{PluginLog.UserFolder}/{fileName}");
        }
        return _logFilePath;
    }

    public async Task LogMessageAsync(string message)
    {
        try
        {
            // When debug output is off, the call returns before taking the lock or touching the
            // file.
            if (!_showDebugInfo)
                return;

            // The timestamp, in day.month.year hours:minutes:seconds:milliseconds form, goes on
            // its own line above the message.
            message = $"{DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss:fff")}{Environment.NewLine}{message}";

            await _semaphore.WaitAsync();
            try
            {
                var log = new FileInfo(GetLogFileFullPath());

                if (log.Exists && log.Length > MaxLogFileSizeBytes)
                    log.Delete();

                // Append mode creates the file if it is missing or was just deleted, and
                // FileShare.Read still lets other readers open it.
                using var fs = new FileStream(log.FullName, FileMode.Append, FileAccess.Write, FileShare.Read);
                using var sw = new StreamWriter(fs);

                await sw.WriteLineAsync(message);
            }
            finally
            {
                _semaphore.Release();
            }
        }
        catch
        {
            // Logging should never throw.
        }
    }

    // Clears the current log file.
    public void ClearLogFile()
    {
        // A blocking wait, unlike the async waits used for writing and reading.
        _semaphore.Wait();
        try
        {
            var log = new FileInfo(GetLogFileFullPath());
            if (log.Exists)
                log.Delete();
        }
        catch { }
        finally { _semaphore.Release(); }
    }

    // Returns full path of log file.
    public string GetLogFilePath() => GetLogFileFullPath();

    // Read log file asynchronously.
    public async Task<byte[]> ReadAllBytesAsync()
    {
        await _semaphore.WaitAsync();
        try
        {
            var path = GetLogFileFullPath();
            // Returns null, not an empty array, when no log exists yet.
            if (!File.Exists(path))
                return null;

            return await File.ReadAllBytesAsync(path);
        }
        catch
        {
            return null;
        }
        finally
        {
            _semaphore.Release();
        }
    }
}
