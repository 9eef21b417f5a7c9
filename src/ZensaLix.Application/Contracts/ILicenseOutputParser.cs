using ZensaLix.Domain.Common;

namespace ZensaLix.Application.Contracts;

/// <summary>
/// Transforms raw CLI output into a fully structured snapshot.
/// </summary>
public interface ILicenseOutputParser
{
    /// <summary>
    /// Parses raw output and outputs a Result containing snapshot or an error message.
    /// </summary>
    Result<ParsedServerSnapshot> Parse(RawProcessOutput output);
}
