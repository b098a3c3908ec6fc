// Stand-in for nopCommerce's Nop.Core.Infrastructure.NopFileProvider: file operations under the host's root folder.
namespace Nop.Core.Infrastructure;

/// <summary>
/// IO functions using the on-disk file system
/// </summary>
public partial class NopFileProvider : INopFileProvider
{
    #region Fields

    private readonly string _rootPath;

    #endregion

    #region Ctor

    /// <summary>
    /// Initializes a new instance of a NopFileProvider
    /// </summary>
    /// <param name="rootPath">The folder "~/" maps to</param>
    public NopFileProvider(string rootPath)
    {
        _rootPath = Path.GetFullPath(rootPath);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Combines an array of strings into a path
    /// </summary>
    /// <param name="paths">An array of parts of the path</param>
    /// <returns>The combined paths</returns>
    public virtual string Combine(params string[] paths)
    {
        return Path.Combine(paths.Select(path => path.Replace('\\', Path.DirectorySeparatorChar)).ToArray());
    }

    /// <summary>
    /// Creates all directories and subdirectories in the specified path unless they already exist
    /// </summary>
    /// <param name="path">The directory to create</param>
    public virtual void CreateDirectory(string path)
    {
        Directory.CreateDirectory(path);
    }

    /// <summary>
    /// Determines whether the given path refers to an existing directory on disk
    /// </summary>
    /// <param name="path">The path to test</param>
    /// <returns>True if the path refers to an existing directory</returns>
    public virtual bool DirectoryExists(string path)
    {
        return Directory.Exists(path);
    }

    /// <summary>
    /// Determines whether the specified file exists
    /// </summary>
    /// <param name="filePath">The file to check</param>
    /// <returns>True if the file exists</returns>
    public virtual bool FileExists(string filePath)
    {
        return File.Exists(filePath);
    }

    /// <summary>
    /// Returns the file name and extension of the specified path string
    /// </summary>
    /// <param name="path">The path string from which to obtain the file name and extension</param>
    /// <returns>The characters after the last directory character in path</returns>
    public virtual string GetFileName(string path)
    {
        return Path.GetFileName(path);
    }

    /// <summary>
    /// Maps a virtual path to a physical disk path
    /// </summary>
    /// <param name="path">The path to map. E.g. "~/bin"</param>
    /// <returns>The physical path under the root folder</returns>
    public virtual string MapPath(string path)
    {
        path = path.Replace("~/", string.Empty).TrimStart('/').Replace('\\', '/');

        var pathEnd = path.EndsWith('/') ? Path.DirectorySeparatorChar.ToString() : string.Empty;

        return Combine(_rootPath, path) + pathEnd;
    }

    /// <summary>
    /// Opens a binary file, reads the contents of the file into a byte array, and then closes the file
    /// </summary>
    /// <param name="filePath">The file to open for reading</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the file's contents</returns>
    public virtual async Task<byte[]> ReadAllBytesAsync(string filePath)
    {
        return File.Exists(filePath) ? await File.ReadAllBytesAsync(filePath) : Array.Empty<byte>();
    }

    /// <summary>
    /// Writes the specified byte array to the file
    /// </summary>
    /// <param name="filePath">The file to write to</param>
    /// <param name="bytes">The bytes to write to the file</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task WriteAllBytesAsync(string filePath, byte[] bytes)
    {
        await File.WriteAllBytesAsync(filePath, bytes);
    }

    #endregion
}
