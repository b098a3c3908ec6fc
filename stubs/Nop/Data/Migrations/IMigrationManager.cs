// Stand-in for nopCommerce's Nop.Data.Migrations.IMigrationManager: runs a plug-in's migrations up on install.
using System.Reflection;

namespace Nop.Data.Migrations;

/// <summary>
/// Represents a migration manager
/// </summary>
public partial interface IMigrationManager
{
    /// <summary>
    /// Executes all found (and unapplied) migrations
    /// </summary>
    /// <param name="assembly">Assembly to find the migration</param>
    /// <param name="migrationProcessType">Type of migration process</param>
    /// <param name="commitVersionOnly">Commit only version information</param>
    void ApplyUpMigrations(Assembly assembly, MigrationProcessType migrationProcessType = MigrationProcessType.Installation, bool commitVersionOnly = false);
}
