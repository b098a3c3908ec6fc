// Stand-in for nopCommerce's Nop.Data.Migrations.MigrationManager: runs the [NopMigration] migrations of an assembly with FluentMigrator over the SQLite database.
using System.Reflection;
using FluentMigrator.Infrastructure;
using FluentMigrator.Runner;
using Microsoft.Extensions.DependencyInjection;

namespace Nop.Data.Migrations;

/// <summary>
/// Represents the migration manager
/// </summary>
public partial class MigrationManager : IMigrationManager
{
    #region Fields

    private readonly NopDataSettings _dataSettings;

    #endregion

    #region Ctor

    public MigrationManager(NopDataSettings dataSettings)
    {
        _dataSettings = dataSettings;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Creates the FluentMigrator runner's services for the migrations of an assembly
    /// </summary>
    /// <param name="assembly">Assembly to find the migrations</param>
    /// <returns>Service provider</returns>
    protected virtual ServiceProvider CreateRunnerServices(Assembly assembly)
    {
        return new ServiceCollection()
            .AddFluentMigratorCore()
            .ConfigureRunner(runner => runner
                .AddSQLite()
                .WithGlobalConnectionString(_dataSettings.ConnectionString)
                .ScanIn(assembly).For.Migrations())
            .BuildServiceProvider(false);
    }

    /// <summary>
    /// Gets the [NopMigration] migrations of the assembly for the migration process, ordered by version
    /// </summary>
    /// <param name="runner">Migration runner</param>
    /// <param name="migrationProcessType">Type of migration process</param>
    /// <returns>Migrations</returns>
    protected virtual IList<IMigrationInfo> GetMigrations(MigrationRunner runner, MigrationProcessType migrationProcessType)
    {
        return runner.MigrationLoader.LoadMigrations().Values
            .Where(migrationInfo =>
            {
                var attribute = migrationInfo.Migration.GetType().GetCustomAttribute<NopMigrationAttribute>();

                return attribute != null
                    && (migrationProcessType == MigrationProcessType.NoMatter
                        || attribute.TargetMigrationProcess == MigrationProcessType.NoMatter
                        || attribute.TargetMigrationProcess == migrationProcessType);
            })
            .OrderBy(migrationInfo => migrationInfo.Version)
            .ToList();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Executes all found (and unapplied) migrations
    /// </summary>
    /// <param name="assembly">Assembly to find the migration</param>
    /// <param name="migrationProcessType">Type of migration process</param>
    /// <param name="commitVersionOnly">Commit only version information</param>
    public virtual void ApplyUpMigrations(Assembly assembly, MigrationProcessType migrationProcessType = MigrationProcessType.Installation, bool commitVersionOnly = false)
    {
        ArgumentNullException.ThrowIfNull(assembly);

        using var services = CreateRunnerServices(assembly);
        using var scope = services.CreateScope();
        var runner = (MigrationRunner)scope.ServiceProvider.GetRequiredService<IMigrationRunner>();

        foreach (var migrationInfo in GetMigrations(runner, migrationProcessType))
        {
            if (runner.VersionLoader.VersionInfo.HasAppliedMigration(migrationInfo.Version))
                continue;

            if (commitVersionOnly)
                runner.VersionLoader.UpdateVersionInfo(migrationInfo.Version, migrationInfo.Description ?? migrationInfo.Migration.GetType().Name);
            else
                runner.ApplyMigrationUp(migrationInfo, true);
        }
    }

    #endregion
}
