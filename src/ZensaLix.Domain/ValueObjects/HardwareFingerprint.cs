/*
 * Wraps a validated hardware identifier. Create trims and upper-cases the input, then accepts it
 * only if it matches a fixed LL prefix followed by four hyphen-separated groups of four hex
 * digits.
 */
using System;
using System.Text.RegularExpressions;
using ZensaLix.Domain.Common;

namespace ZensaLix.Domain.ValueObjects;

public readonly partial record struct HardwareFingerprint
{
    private static readonly Regex ValidationRegex = GeneratedValidationRegex();

    public string Value { get; }

    private HardwareFingerprint(string value)
    {
        Value = value;
    }

    public static Result<HardwareFingerprint> Create(string raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
        {
            return Result<HardwareFingerprint>.Failure(Error.Validation);
        }

        // Upper-casing before matching lets lower-case hex input pass the pattern, and it makes
        // equal identifiers compare equal as stored values.
        var normalized = raw.Trim().ToUpperInvariant();

        if (!ValidationRegex.IsMatch(normalized))
        {
            return Result<HardwareFingerprint>.Failure(Error.Failure("HardwareFingerprint.InvalidFormat", "Hardware fingerprint must follow the format LL-XXXX-XXXX-XXXX-XXXX."));
        }

        return Result<HardwareFingerprint>.Success(new HardwareFingerprint(normalized));
    }

    public override string ToString() => Value;

    [GeneratedRegex(@"^LL-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{4}$", RegexOptions.Compiled)]
    private static partial Regex GeneratedValidationRegex();
}
