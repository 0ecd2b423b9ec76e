/*
 * Backs up and restores the SQLite file the context is connected to, using SQLite's online backup
 * between two connections opened through the same connection-string builder. The live path comes
 * from the context's connection, and a Backups folder beside it holds the generated backups, which
 * GetAvailableBackupsAsync lists. All the work runs synchronously, and the methods return
 * completed tasks.
 */
using HRPayroll.Application.Common.Interfaces;
using HRPayroll.Application.DTOs;
using HRPayroll.Infrastructure.Persistence;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace HRPayroll.Infrastructure.Services;

/// <summary>
/// SQLite online backups of the live database into a Backups folder beside it; a backup keeps the
/// database's encryption key.
/// </summary>
public class DatabaseBackupService : IDatabaseBackupService
{
    private readonly HRPayrollDbContext _context;

    public DatabaseBackupService(HRPayrollDbContext context)
    {
        _context = context;
    }

    /// <summary>
    /// The cast needs the context to run on a SqliteConnection; DataSource is the file path that
    /// backups and restores start from.
    /// </summary>
    private string LiveDatabasePath => ((SqliteConnection)_context.Database.GetDbConnection()).DataSource;

    public string GetBackupDirectory() => Path.Combine(Path.GetDirectoryName(LiveDatabasePath)!, "Backups");

    public Task<string> BackupAsync(string? targetPath = null, CancellationToken ct = default)
    {
        // Milliseconds in the name keep apart two backups made within the same second.
        var path = targetPath ?? Path.Combine(GetBackupDirectory(), $"masshr_{DateTime.Now:yyyyMMdd_HHmmss_fff}.db");
        // Creates the target folder, a custom one included, before SQLite opens the file.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);

        using var live = Open(LiveDatabasePath);
        using var target = Open(path);
        live.BackupDatabase(target);
        return Task.FromResult(path);
    }

    /// <summary>
    /// Copies the backup over the live database, page by page, while the program runs.
    /// </summary>
    public Task RestoreAsync(string backupFilePath, CancellationToken ct = default)
    {
        if (!File.Exists(backupFilePath))
            throw new FileNotFoundException("Backup file not found.", backupFilePath);

        using var backup = Open(backupFilePath);
        using var live = Open(LiveDatabasePath);
        // The direction is the reverse of BackupAsync: the backup file is the source and the live
        // file is the target.
        backup.BackupDatabase(live);
        return Task.CompletedTask;
    }

    public Task<IReadOnlyList<BackupInfo>> GetAvailableBackupsAsync(CancellationToken ct = default)
    {
        var dir = new DirectoryInfo(GetBackupDirectory());
        // A missing folder gives an empty list; files come newest first, and a backup written to a
        // custom path elsewhere is not listed.
        IReadOnlyList<BackupInfo> backups = !dir.Exists ? [] : dir.GetFiles("*.db")
            .OrderByDescending(f => f.LastWriteTimeUtc)
            .Select(f => new BackupInfo(f.Name, f.FullName, f.LastWriteTime, f.Length))
            .ToList();
        return Task.FromResult(backups);
    }

    private static SqliteConnection Open(string path)
    {
        var conn = new SqliteConnection(DatabaseEncryption.BuildConnectionString(path, false));
        conn.Open();
        return conn;
    }
}
