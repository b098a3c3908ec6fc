// Stands in for the plug-in maker's licence server. It runs in-process and always refuses:
// every registration, serial-number check and trial renewal is answered with an error message.
// No serial number, store URL or date makes it grant anything.

namespace Licensing;

/// <summary>
/// Represents an answer of the licence server
/// </summary>
public class LicenseServerAnswer
{
    /// <summary>
    /// Gets a value indicating whether the request was granted (the stand-in never grants)
    /// </summary>
    public bool Granted { get; init; }

    /// <summary>
    /// Gets the message of the licence server (the reason of a refusal)
    /// </summary>
    public string Message { get; init; }
}

/// <summary>
/// Represents the licence server stand-in
/// </summary>
public class LicenseServer
{
    #region Utilities

    private static Task<LicenseServerAnswer> RefuseAsync(string message)
    {
        return Task.FromResult(new LicenseServerAnswer { Granted = false, Message = message });
    }

    #endregion

    #region Methods

    /// <summary>
    /// Registers an installation of a plug-in
    /// </summary>
    /// <param name="systemName">System name of the plug-in</param>
    /// <param name="storeUrl">URL of the store</param>
    /// <param name="serialNumber">Serial number; null or empty for a trial installation</param>
    /// <returns>The answer; the stand-in always refuses</returns>
    public Task<LicenseServerAnswer> RegisterAsync(string systemName, string storeUrl, string serialNumber)
    {
        return RefuseAsync($"The licence server refused to register {systemName} for {storeUrl}: registration is not available.");
    }

    /// <summary>
    /// Checks the serial number of an installation
    /// </summary>
    /// <param name="systemName">System name of the plug-in</param>
    /// <param name="storeUrl">URL of the store</param>
    /// <param name="serialNumber">Serial number</param>
    /// <returns>The answer; the stand-in always refuses</returns>
    public Task<LicenseServerAnswer> CheckSerialNumberAsync(string systemName, string storeUrl, string serialNumber)
    {
        return RefuseAsync($"The licence server refused the serial number for {systemName} at {storeUrl}: the serial number is not valid.");
    }

    /// <summary>
    /// Renews the trial period of an installation
    /// </summary>
    /// <param name="systemName">System name of the plug-in</param>
    /// <param name="storeUrl">URL of the store</param>
    /// <returns>The answer; the stand-in always refuses</returns>
    public Task<LicenseServerAnswer> RenewTrialAsync(string systemName, string storeUrl)
    {
        return RefuseAsync($"The licence server refused to renew the trial period of {systemName} for {storeUrl}.");
    }

    #endregion
}
