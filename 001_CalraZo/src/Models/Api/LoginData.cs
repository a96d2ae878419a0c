namespace CalraZo.Models.Api;

/// <summary>
/// The tokens a sign-in or a refresh returns, with the instant the bearer token stops working.
/// </summary>
public class LoginData
{
    public string BearerToken { get; set; } = string.Empty;
    public DateTime BearerExpiry { get; set; }
    public string RefreshToken { get; set; } = string.Empty;
}
