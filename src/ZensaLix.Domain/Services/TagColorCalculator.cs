using System;
using System.Collections.Generic;
using System.Linq;
using ZensaLix.Domain.ValueObjects;

namespace ZensaLix.Domain.Services;

/// <summary>
/// Pure domain service for determining visual tag styling colors.
/// Ensures identical tag names consistently resolve to the same color across the entire platform
/// with zero network or database dependencies.
/// </summary>
public static class TagColorCalculator
{
    /// <summary>
    /// Shares ServerTag's palette, so a hashed color always passes ServerTag's color check. The
    /// modulus below depends on its count.
    /// </summary>
    public static readonly IReadOnlyList<string> AllowedColors = ServerTag.AllowedColors;

    // Curated, industrial semantic color map for standard engineering systems
    private static readonly Dictionary<string, string> CuratedSuggestions = new(StringComparer.OrdinalIgnoreCase)
    {
        { "CAD", "blue" },
        { "Simulation", "purple" },
        { "Engineering", "emerald" },
        { "Critical", "rose" },
        { "Prod", "rose" },
        { "Production", "rose" },
        { "Ansys", "amber" },
        { "Dassault", "indigo" },
        { "Global", "cyan" },
        { "CAE", "purple" },
        { "CFD", "cyan" },
        { "FEM", "emerald" },
        { "Dev", "slate" },
        { "Development", "slate" }
    };

    /// <summary>
    /// Gets the curated semantic color mappings.
    /// </summary>
    public static IReadOnlyDictionary<string, string> GetCuratedSuggestions() => CuratedSuggestions;

    /// <summary>
    /// Resolves a stable, deterministic color token based on tag string name.
    /// First checks curated mappings. For unlisted tags, hashes using FNV-1a Ordinal algorithm and modulo palette size.
    /// </summary>
    /// <param name="tagName">Tag string name.</param>
    /// <returns>Validated color palette identifier.</returns>
    public static string ComputeDeterministicColor(string tagName)
    {
        // Null or blank names get the default color, not a hashed one.
        if (string.IsNullOrWhiteSpace(tagName))
        {
            return ServerTag.DefaultColor;
        }

        // Trimming first lets " CAD " match the curated entry. That lookup also ignores case.
        var normalized = tagName.Trim();

        // 1. Curated map lookup
        if (CuratedSuggestions.TryGetValue(normalized, out var curatedColor))
        {
            return curatedColor;
        }

        // 2. Deterministic FNV-1a hash lookup for user-defined names
        const uint fnvPrime = 16777619;
        const uint fnvOffsetBasis = 2166136261;

        uint hash = fnvOffsetBasis;
        // Lowercasing keeps "Solver" and "solver" on the same color, matching the case-insensitive
        // curated lookup.
        var lowerName = normalized.ToLowerInvariant();

        foreach (var character in lowerName)
        {
            // Hashes UTF-16 code units, not UTF-8 bytes. The multiply wraps modulo 2^32 in the
            // default unchecked context.
            hash ^= character;
            hash *= fnvPrime;
        }

        // The modulus is taken on the unsigned value, so the index stays in range. Casting the
        // hash to int first could make it negative.
        var paletteIndex = (int)(hash % (uint)AllowedColors.Count);
        return AllowedColors[paletteIndex];
    }
}
