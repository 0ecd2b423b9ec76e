using System.Text.Json;
using HRPayroll.Application.Common.Interfaces;

namespace HRPayroll.Infrastructure.Services;

/// <summary>
/// The shared session store: the signed-in session, in memory and in a small JSON file beside the
/// database, so the desktop and web programs on one machine share it. A session in the file that
/// this process did not set is pending: it gives its ids and company but is not authenticated
/// until the user signs in here.
/// </summary>
public class SessionStore : ISessionStore
{
    private readonly string _filePath;
    private readonly object _lock = new();
    private Session? _session;
    private string? _ownJson;
    private DateTime? _readStamp;

    private record Session(int UserId, string Email, string Role, int? CompanyId, string? CompanyName);

    public SessionStore(string filePath)
    {
        _filePath = filePath;
    }

    public int? UserId => Current?.UserId;
    public int? CompanyId => Current?.CompanyId;
    public string? CompanyName => Current?.CompanyName;
    public string? Email => Current?.Email;
    public string? Role => Current?.Role;
    public bool IsAuthenticated => Current is not null && IsOwn;
    public bool HasPendingSharedSession => Current is not null && !IsOwn;
    public string? PendingEmail => HasPendingSharedSession ? _session!.Email : null;

    private bool IsOwn => _ownJson is not null && _ownJson == JsonSerializer.Serialize(_session);

    /// <summary>
    /// The file is read again whenever it has changed since the last read.
    /// </summary>
    private Session? Current
    {
        get
        {
            lock (_lock)
            {
                DateTime? stamp = File.Exists(_filePath) ? File.GetLastWriteTimeUtc(_filePath) : null;
                if (stamp != _readStamp)
                {
                    _session = stamp is null ? null : JsonSerializer.Deserialize<Session>(File.ReadAllText(_filePath));
                    _readStamp = stamp;
                }
                return _session;
            }
        }
    }

    public void SetSession(int userId, string email, string role, int? companyId, string? companyName)
        => Write(new Session(userId, email, role, companyId, companyName));

    public void SetCompany(int companyId, string companyName)
    {
        if (Current is { } session) Write(session with { CompanyId = companyId, CompanyName = companyName });
    }

    public void Clear()
    {
        lock (_lock)
        {
            File.Delete(_filePath);
            _session = null;
            _ownJson = null;
            _readStamp = null;
        }
    }

    private void Write(Session session)
    {
        lock (_lock)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_filePath)!);
            _ownJson = JsonSerializer.Serialize(session);
            File.WriteAllText(_filePath, _ownJson);
            _session = session;
            _readStamp = File.GetLastWriteTimeUtc(_filePath);
        }
    }
}
