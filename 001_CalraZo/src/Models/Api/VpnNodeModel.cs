namespace CalraZo.Models.Api;

/// <summary>
/// One VPN node the signed-in user may use, as listed by the nodes screen.
/// </summary>
public class VpnNodeModel
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string ServerAddress { get; set; } = string.Empty;
}
