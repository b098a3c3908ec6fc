using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Misc.LexwareOffice;

public static class PluginLog
{
    public const int ReleaseVersion = 100; //v1.00

    //marketplace
    public static string SystemName => "MelveVo.LexwareOffice";
    public static string SystemName2 => "MelveVo.LexwareOffice.All";
    public static string SystemName2All => "MelveVo.LexwareOffice.All";
    public static string SystemName3 => "LexwareOffice";
    public static string Folder => "Misc";

    public static DateTime NopCommerceReleaseDate => new(2025, 10, 20);

    /// <summary>
    /// Gets the folder (relative to the application root) that holds the plugin's own files; the folder is created when it is missing
    /// </summary>
    public static string UserFolder
    {
        get
        {
            var folder = $"App_Data/{SystemName}";
            var fileProvider = EngineContext.Current.Resolve<INopFileProvider>();
            var path = fileProvider.MapPath($"~/{folder}");
            if (!fileProvider.DirectoryExists(path))
                fileProvider.CreateDirectory(path);

            return folder;
        }
    }
}
