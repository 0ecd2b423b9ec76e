using HRPayroll.Application.Common.Interfaces;

namespace HRPayroll.Infrastructure.Services;

/// <summary>
/// The caller's identity for one scope. LocalAuthenticationService sets it; whatever it has not set
/// falls back to the shared session store.
/// </summary>
public class CurrentUserService : ICurrentUserService
{
    private readonly ISessionStore? _store;
    private int? _userId;
    private int? _companyId;
    private string? _companyName;
    private string? _email;
    private string? _role;

    public CurrentUserService() { }

    public CurrentUserService(ISessionStore store)
    {
        _store = store;
    }

    public int? UserId { get => _userId ?? _store?.UserId; set => _userId = value; }
    public int? CompanyId { get => _companyId ?? _store?.CompanyId; set => _companyId = value; }
    public string? CompanyName { get => _companyName ?? _store?.CompanyName; set => _companyName = value; }
    public string? Email { get => _email ?? _store?.Email; set => _email = value; }
    public string? Role { get => _role ?? _store?.Role; set => _role = value; }

    public bool IsAuthenticated => _userId is not null || (_store?.IsAuthenticated ?? false);
}
