/*
 * Represents a named server tag with a palette color. Create trims the name, rejects blank names
 * or names over 30 characters, and maps any missing or unrecognized color to DefaultColor.
 */
using System;
using System.Linq;
using ZensaLix.Domain.Common;

namespace ZensaLix.Domain.ValueObjects;

public sealed record ServerTag
{
    public const int MaxNameLength = 30;
    public const string DefaultColor = "indigo";
    public static readonly string[] AllowedColors = { "blue", "emerald", "purple", "amber", "rose", "indigo", "cyan", "orange", "slate" };

    public string Name { get; }
    public string Color { get; }

    private ServerTag(string name, string color)
    {
        Name = name;
        Color = color;
    }

    public static Result<ServerTag> Create(string name, string color = null)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return Result<ServerTag>.Failure(Error.Failure("ServerTag.EmptyName", "Tag name cannot be empty."));
        }

        // The length limit applies after trimming, so surrounding spaces don't count toward
        // MaxNameLength.
        var formattedName = name.Trim();
        if (formattedName.Length > MaxNameLength)
        {
            return Result<ServerTag>.Failure(Error.Failure("ServerTag.NameTooLong", $"Tag name cannot exceed {MaxNameLength} characters."));
        }

        var resolvedColor = NormalizeColor(color);
        return Result<ServerTag>.Success(new ServerTag(formattedName, resolvedColor));
    }

    private static string NormalizeColor(string color)
    {
        if (string.IsNullOrWhiteSpace(color))
        {
            return DefaultColor;
        }

        var lowered = color.Trim().ToLowerInvariant();
        // The input is lower-cased before the lookup, so the stored color is always lower-case,
        // and an unknown value such as "Teal" quietly becomes DefaultColor instead of failing.
        return AllowedColors.Contains(lowered, StringComparer.OrdinalIgnoreCase) ? lowered : DefaultColor;
    }
}
