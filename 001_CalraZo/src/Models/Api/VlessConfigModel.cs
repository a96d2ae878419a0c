namespace CalraZo.Models.Api;

/// <summary>
/// A node's VLESS settings as the API sends them; ConnectionUrl is the vless:// share link built
/// from the same fields.
/// </summary>
public class VlessConfigModel
{
    public string Host { get; set; } = string.Empty;
    public int Port { get; set; }
    public string UserId { get; set; } = string.Empty;
    public string? Encryption { get; set; }
    public string? Flow { get; set; }
    public string? Network { get; set; }
    public string? Security { get; set; }
    public string Sni { get; set; } = string.Empty;
    public string? Path { get; set; }
    public string? WsHost { get; set; }
    public string? ConnectionUrl { get; set; }
}
