// Stand-in for nopCommerce's Nop.Data.Migrations.NopMigrationAttribute: a FluentMigrator migration whose version comes from its date.
using System.Globalization;
using FluentMigrator;

namespace Nop.Data.Migrations;

/// <summary>
/// Attribute for a migration
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
public partial class NopMigrationAttribute : MigrationAttribute
{
    #region Fields

    private static readonly string[] _dateFormats =
    {
        "yyyy-MM-dd HH:mm:ss", "yyyy.MM.dd HH:mm:ss", "yyyy/MM/dd HH:mm:ss",
        "yyyy-MM-dd HH:mm:ss:fffffff", "yyyy.MM.dd HH:mm:ss:fffffff", "yyyy/MM/dd HH:mm:ss:fffffff"
    };

    #endregion

    #region Ctor

    /// <summary>
    /// Initializes a new instance of the NopMigrationAttribute class
    /// </summary>
    /// <param name="dateTime">The migration date time string to convert on version, e.g. "2020/01/31 11:24:16:2551771"</param>
    /// <param name="description">The migration description</param>
    /// <param name="targetMigrationProcess">The target migration process</param>
    public NopMigrationAttribute(string dateTime, string description, MigrationProcessType targetMigrationProcess = MigrationProcessType.NoMatter)
        : base(GetVersion(dateTime), description)
    {
        TargetMigrationProcess = targetMigrationProcess;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Converts the migration date to the migration version (its ticks)
    /// </summary>
    /// <param name="dateTime">The migration date time string</param>
    /// <returns>Version</returns>
    private static long GetVersion(string dateTime)
    {
        return DateTime.ParseExact(dateTime, _dateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None).Ticks;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Target migration process
    /// </summary>
    public MigrationProcessType TargetMigrationProcess { get; }

    #endregion
}
