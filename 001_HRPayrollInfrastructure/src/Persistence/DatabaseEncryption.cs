using System.Security.Cryptography;
using Microsoft.Data.Sqlite;

namespace HRPayroll.Infrastructure.Persistence;

/// <summary>
/// The database file is encrypted by SQLite3 Multiple Ciphers with a random key that is made on
/// first use and kept in a key file in the data folder.
/// </summary>
public static class DatabaseEncryption
{
    private static readonly object KeyLock = new();

    private static string KeyFilePath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MassHR", "masshr.key");

    public static string GetPassword()
    {
        lock (KeyLock)
        {
            if (File.Exists(KeyFilePath)) return File.ReadAllText(KeyFilePath).Trim();

            Directory.CreateDirectory(Path.GetDirectoryName(KeyFilePath)!);
            var key = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
            File.WriteAllText(KeyFilePath, key);
            return key;
        }
    }

    /// <summary>
    /// Encrypts an existing plain SQLite file in place; an encrypted or missing file is left alone.
    /// </summary>
    public static void EnsureEncrypted(string path, string password)
    {
        if (!File.Exists(path) || new FileInfo(path).Length == 0) return;

        var header = new byte[16];
        using (var file = File.OpenRead(path))
            file.ReadExactly(header);
        if (System.Text.Encoding.ASCII.GetString(header) != "SQLite format 3\0") return;

        using (var conn = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Pooling = false }.ToString()))
        {
            conn.Open();
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT quote($password)";
            cmd.Parameters.AddWithValue("$password", password);
            var quoted = (string)cmd.ExecuteScalar()!;
            cmd.Parameters.Clear();
            cmd.CommandText = $"PRAGMA rekey = {quoted};";
            cmd.ExecuteNonQuery();
        }
    }

    public static string BuildConnectionString(string path, bool readOnly) => new SqliteConnectionStringBuilder
    {
        DataSource = path,
        Mode = readOnly ? SqliteOpenMode.ReadOnly : SqliteOpenMode.ReadWriteCreate,
        Password = GetPassword()
    }.ToString();
}
