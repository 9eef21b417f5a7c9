using ZensaLix.Domain.Common;
using ZensaLix.Domain.ValueObjects;

namespace ZensaLix.Domain.Entities;

/// <summary>
/// Represents a user-defined tag catalog item used to consistently track and display tag labels.
/// </summary>
public sealed class TagCatalogItem
{
    /// <summary>
    /// Maximum number of characters allowed for a tag name.
    /// </summary>
    public const int MaxNameLength = 30;

    /// <summary>
    /// Unique tag name in text format.
    /// </summary>
    public string Name { get; private set; }

    /// <summary>
    /// Hex color string, normalized to lower case (e.g. #6366f1).
    /// </summary>
    public string Color { get; private set; }

    /// <summary>
    /// Timestamp of record creation.
    /// </summary>
    public DateTimeOffset CreatedAt { get; }

    /// <summary>
    /// Timestamp of record modification.
    /// </summary>
    public DateTimeOffset UpdatedAt { get; private set; }

    private TagCatalogItem(string name, string color, DateTimeOffset createdAt, DateTimeOffset updatedAt)
    {
        Name = name;
        Color = color;
        CreatedAt = createdAt;
        UpdatedAt = updatedAt;
    }

    /// <summary>
    /// Factory method to create a new tag catalog item.
    /// </summary>
    public static Result<TagCatalogItem> Create(string name, string color, DateTimeOffset now)
    {
        // Same validation as Restore. A new item starts with CreatedAt and UpdatedAt equal.
        var validation = Validate(name, color);
        if (validation.IsFailure)
        {
            return Result<TagCatalogItem>.Failure(validation.Error);
        }

        // Value is always set when validation succeeded.
        var (validName, validColor) = validation.Value!;
        return Result<TagCatalogItem>.Success(new TagCatalogItem(validName, validColor, now, now));
    }

    /// <summary>
    /// Factory method to restore an existing tag catalog item from persistence.
    /// </summary>
    public static Result<TagCatalogItem> Restore(string name, string color, DateTimeOffset createdAt, DateTimeOffset updatedAt)
    {
        // Stored rows are re-validated, so a row that breaks the current name or palette rules
        // fails to restore instead of loading.
        var validation = Validate(name, color);
        if (validation.IsFailure)
        {
            return Result<TagCatalogItem>.Failure(validation.Error);
        }

        var (validName, validColor) = validation.Value!;
        return Result<TagCatalogItem>.Success(new TagCatalogItem(validName, validColor, createdAt, updatedAt));
    }

    /// <summary>
    /// Updates the color of the tag, verifying it belongs to the curated palette.
    /// </summary>
    public Result<bool> UpdateColor(string newColor, DateTimeOffset now)
    {
        // Trimmed and lowercased before the palette lookup, so "#6366F1 " matches "#6366f1". The
        // stored form is the normalized one.
        if (string.IsNullOrWhiteSpace(newColor) || !ServerTag.AllowedColors.Contains(newColor.Trim().ToLowerInvariant()))
        {
            return Result<bool>.Failure(Error.Failure("TagCatalogItem.InvalidColor", "Color must be one of the supported palette colors."));
        }

        Color = newColor.Trim().ToLowerInvariant();
        // UpdatedAt changes only when the update succeeds.
        UpdatedAt = now;
        return Result<bool>.Success(true);
    }

    /// <summary>
    /// Renames the tag, enforcing trim and validation rules.
    /// </summary>
    public Result<bool> Rename(string newName, DateTimeOffset now)
    {
        // Same rules as Validate. Uniqueness of the name is not checked in this class.
        if (string.IsNullOrWhiteSpace(newName))
        {
            return Result<bool>.Failure(Error.Failure("TagCatalogItem.InvalidName", "Tag name cannot be empty."));
        }

        var trimmed = newName.Trim();
        // Length is measured after trimming: 30 characters are accepted, 31 rejected.
        if (trimmed.Length > MaxNameLength)
        {
            return Result<bool>.Failure(Error.Failure("TagCatalogItem.NameTooLong", $"Tag name cannot exceed {MaxNameLength} characters."));
        }

        Name = trimmed;
        UpdatedAt = now;
        return Result<bool>.Success(true);
    }

    /// <summary>
    /// The name is checked before the color, so when both are invalid only the name error is
    /// returned.
    /// </summary>
    private static Result<(string ValidName, string ValidColor)> Validate(string name, string color)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return Result<(string, string)>.Failure(Error.Failure("TagCatalogItem.InvalidName", "Tag name cannot be empty."));
        }

        var trimmedName = name.Trim();
        if (trimmedName.Length > MaxNameLength)
        {
            return Result<(string, string)>.Failure(Error.Failure("TagCatalogItem.NameTooLong", $"Tag name cannot exceed {MaxNameLength} characters."));
        }

        if (string.IsNullOrWhiteSpace(color) || !ServerTag.AllowedColors.Contains(color.Trim().ToLowerInvariant()))
        {
            return Result<(string, string)>.Failure(Error.Failure("TagCatalogItem.InvalidColor", "Color must be one of the supported palette colors."));
        }

        return Result<(string, string)>.Success((trimmedName, color.Trim().ToLowerInvariant()));
    }
}
