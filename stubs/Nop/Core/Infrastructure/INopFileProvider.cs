// Stand-in for nopCommerce's Nop.Core.Infrastructure.INopFileProvider: only the file operations callers use.
namespace Nop.Core.Infrastructure;

/// <summary>
/// A file provider abstraction
/// </summary>
public partial interface INopFileProvider
{
    /// <summary>
    /// Combines an array of strings into a path
    /// </summary>
    /// <param name="paths">An array of parts of the path</param>
    /// <returns>The combined paths</returns>
    string Combine(params string[] paths);

    /// <summary>
    /// Creates all directories and subdirectories in the specified path unless they already exist
    /// </summary>
    /// <param name="path">The directory to create</param>
    void CreateDirectory(string path);

    /// <summary>
    /// Determines whether the given path refers to an existing directory on disk
    /// </summary>
    /// <param name="path">The path to test</param>
    /// <returns>True if the path refers to an existing directory</returns>
    bool DirectoryExists(string path);

    /// <summary>
    /// Determines whether the specified file exists
    /// </summary>
    /// <param name="filePath">The file to check</param>
    /// <returns>True if the file exists</returns>
    bool FileExists(string filePath);

    /// <summary>
    /// Returns the file name and extension of the specified path string
    /// </summary>
    /// <param name="path">The path string from which to obtain the file name and extension</param>
    /// <returns>The characters after the last directory character in path</returns>
    string GetFileName(string path);

    /// <summary>
    /// Maps a virtual path to a physical disk path
    /// </summary>
    /// <param name="path">The path to map. E.g. "~/bin"</param>
    /// <returns>The physical path. E.g. "c:\inetpub\wwwroot\bin"</returns>
    string MapPath(string path);

    /// <summary>
    /// Opens a binary file, reads the contents of the file into a byte array, and then closes the file
    /// </summary>
    /// <param name="filePath">The file to open for reading</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the file's contents</returns>
    Task<byte[]> ReadAllBytesAsync(string filePath);

    /// <summary>
    /// Writes the specified byte array to the file
    /// </summary>
    /// <param name="filePath">The file to write to</param>
    /// <param name="bytes">The bytes to write to the file</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    Task WriteAllBytesAsync(string filePath, byte[] bytes);
}
