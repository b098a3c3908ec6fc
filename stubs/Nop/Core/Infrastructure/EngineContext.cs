// Stand-in for nopCommerce's Nop.Core.Infrastructure.EngineContext: holds the engine the host set up.
namespace Nop.Core.Infrastructure;

/// <summary>
/// Provides access to the singleton instance of the Nop engine
/// </summary>
public partial class EngineContext
{
    #region Methods

    /// <summary>
    /// Sets the static engine instance to the supplied engine
    /// </summary>
    /// <param name="engine">The engine to use</param>
    public static void Replace(IEngine engine)
    {
        Current = engine;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the singleton Nop engine used to access Nop services
    /// </summary>
    public static IEngine Current { get; private set; }

    #endregion
}
