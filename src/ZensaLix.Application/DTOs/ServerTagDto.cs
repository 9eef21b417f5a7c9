using ZensaLix.Domain.ValueObjects;

namespace ZensaLix.Application.DTOs;

/// <summary>Represents a single tag entry on a license server (name + display color).</summary>
public sealed record ServerTagDto(string Name, string Color = ServerTag.DefaultColor);
