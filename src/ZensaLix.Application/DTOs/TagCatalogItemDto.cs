namespace ZensaLix.Application.DTOs;

/// <summary>
/// Represents a tag entry in the global tag catalog.
/// </summary>
public sealed record TagCatalogItemDto(string Name, string Color, int UsageCount, DateTimeOffset CreatedAt, DateTimeOffset UpdatedAt);
