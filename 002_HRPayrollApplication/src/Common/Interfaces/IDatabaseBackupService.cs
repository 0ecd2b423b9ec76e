/*
 * Defines backup and restore for the database. BackupAsync accepts an optional target path and
 * returns a string, RestoreAsync takes a backup file path, and existing backups are listed as
 * BackupInfo records.
 */
using HRPayroll.Application.DTOs;

namespace HRPayroll.Application.Common.Interfaces;

public interface IDatabaseBackupService
{
    Task<string> BackupAsync(string? targetPath = null, CancellationToken ct = default);
    Task RestoreAsync(string backupFilePath, CancellationToken ct = default);
    string GetBackupDirectory();
    Task<IReadOnlyList<BackupInfo>> GetAvailableBackupsAsync(CancellationToken ct = default);
}
