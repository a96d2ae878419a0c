namespace CalraZo.Models.Api;

/// <summary>
/// The envelope around every API answer: whether the call worked, the server's message and the
/// payload.
/// </summary>
public class ApiResponse<T>
{
    public bool Success { get; set; }
    public string? Message { get; set; }
    public T? Data { get; set; }
}
