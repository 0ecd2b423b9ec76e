/*
 * Describes one backup file: its name, full path, write time and size in bytes.
 */
namespace HRPayroll.Application.DTOs;

public record BackupInfo(string FileName, string FilePath, DateTime CreatedAt, long SizeBytes);
