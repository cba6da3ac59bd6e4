namespace EvtaVex.Shared.Model;

/// <summary>Cihazı bağlayan Alsanex hesabının sahibi (depoda JSON olarak tutulur).</summary>
public sealed record LinkedOwner(string Email, string? FirstName, string? LastName, string? SeatRole = null);
