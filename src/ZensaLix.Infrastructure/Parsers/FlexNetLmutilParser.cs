/*
 * Turns the text of a license-server status report into a ParsedServerSnapshot that holds a health
 * status, a server version and a list of license features with their active sessions. Parse reads
 * both output streams together to judge health and find the version, but builds features from
 * standard output only. ExtractFeatures first reads an optional per-feature table into a map of
 * consolidated increments. It then walks each "Users of" block and pulls sessions from the text up
 * to the next header. Last, it adds table-only features with no usage. The one shared state is the
 * injected clock, which fills in the year that checkout times lack.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using ZensaLix.Application.Contracts;
using ZensaLix.Domain.Common;
using ZensaLix.Domain.Entities;
using ZensaLix.Domain.Enums;
using ZensaLix.Domain.ValueObjects;

namespace ZensaLix.Infrastructure.Parsers;

public sealed partial class FlexNetLmutilParser : ILicenseOutputParser
{
    /// <summary>
    /// Gives the "now" used to pick a year for checkout dates, which carry only month and day.
    /// Passing a fixed TimeProvider makes that result repeatable.
    /// </summary>
    private readonly TimeProvider _timeProvider;

    public FlexNetLmutilParser(TimeProvider? timeProvider = null)
    {
        _timeProvider = timeProvider ?? TimeProvider.System;
    }

    /// <summary>
    /// Matches text such as "license server UP (MASTER) v11.16.2", with the bracketed tag optional,
    /// and captures "11.16.2".
    /// </summary>
    [GeneratedRegex(@"license server\s+UP(?:\s*\([^\)]+\))?\s+v(?<version>[\w\.\-]+)", RegexOptions.IgnoreCase, 1000)]
    private static partial Regex ServerVersionRegex();

    /// <summary>
    /// Fallback version source: the first line-start daemon line shaped like "name: UP v1.2".
    /// </summary>
    [GeneratedRegex(@"^\s*[\w\.\-]+:\s*UP\s+v(?<version>[\w\.\-]+)", RegexOptions.IgnoreCase | RegexOptions.Multiline, 1000)]
    private static partial Regex VendorDaemonVersionRegex();

    /// <summary>
    /// Captures the feature name before the colon and the bracket text after it. The lazy match
    /// ends the details at the first ")".
    /// </summary>
    [GeneratedRegex(@"^Users of\s+(?<name>[^:]+):\s*\((?<details>.*?)\)", RegexOptions.IgnoreCase | RegexOptions.Multiline, 1000)]
    private static partial Regex FeatureHeaderRegex();

    [GeneratedRegex(@"Total of\s+(?<total>\d+)\s+licenses?\s+issued", RegexOptions.IgnoreCase, 1000)]
    private static partial Regex TotalIssuedRegex();

    [GeneratedRegex(@"Total of\s+(?<used>\d+)\s+licenses?\s+in use", RegexOptions.IgnoreCase, 1000)]
    private static partial Regex TotalInUseRegex();

    /// <summary>
    /// Session line: the prefix is everything before the "(vX)" bracket. The handle is the trailing
    /// digits inside the next bracket, and the date is "M/D H:MM" after the weekday. A ", N
    /// licenses" count and a "(linger: N)" suffix are optional. Example: "u1 hostA /dev/pts/1
    /// (v2.0) (srv/27000 101), start Mon 3/4 9:15, 2 licenses" gives prefix "u1 hostA /dev/pts/1",
    /// handle 101, date "3/4 9:15" and 2 tokens.
    /// </summary>
    [GeneratedRegex(@"^\s*(?<prefix>.+?)\s+\(v[^\)]+\)\s*\([^\)]*?\s*(?<handle>\d+)\),\s*start\s+[A-Za-z]+\s+(?<date>\d+/\d+\s+\d+:\d+)(?:,\s*(?<tokens>\d+)\s+licenses?)?(?:\s*\((?<linger>linger:\s*\d+)\))?", RegexOptions.IgnoreCase | RegexOptions.Multiline, 1000)]
    private static partial Regex UserSessionRegex();

    [GeneratedRegex(@"lost quorum", RegexOptions.IgnoreCase, 1000)]
    private static partial Regex LostQuorumRegex();

    [GeneratedRegex(@"(?:\bvendor daemon down\b|:\s*DOWN\b)", RegexOptions.IgnoreCase, 1000)]
    private static partial Regex VendorDownRegex();

    [GeneratedRegex(@"cannot connect to license server|license server machine is down|connection refused|not running|timed out|unreachable", RegexOptions.IgnoreCase, 1000)]
    private static partial Regex OfflineSignalRegex();

    /// <summary>
    /// Any ": UP" also counts, so a daemon line alone is enough to mark the server as up.
    /// </summary>
    [GeneratedRegex(@"license server\s+UP\b|:\s*UP\b", RegexOptions.IgnoreCase, 1000)]
    private static partial Regex ServerUpRegex();

    /// <summary>
    /// The word in the fourth column chooses which row regex reads the table, because the expiry
    /// and vendor columns can appear in either order.
    /// </summary>
    [GeneratedRegex(@"^Feature\s+Version\s+#licenses\s+(?<col4>\S+)\s+(?<col5>\S+)", RegexOptions.IgnoreCase | RegexOptions.Multiline, 1000)]
    private static partial Regex OptionITableHeaderRegex();

    [GeneratedRegex(@"^_{5,}\s+_{5,}", RegexOptions.Multiline, 1000)]
    private static partial Regex OptionITableSeparatorRegex();

    [GeneratedRegex(@"^(?<name>\S+)\s+(?<version>\S+)\s+(?<licenses>\d+)\s+(?<vendor>\S+)\s+(?<expires>.+?)(?:\s+Notice:.*)?$", RegexOptions.IgnoreCase, 1000)]
    private static partial Regex OptionIRowVendorFirstRegex();

    /// <summary>
    /// The expiry is matched lazily and the vendor is the last token, so an expiry of several words
    /// still parses. A trailing "Notice:" part is dropped in both row layouts.
    /// </summary>
    [GeneratedRegex(@"^(?<name>\S+)\s+(?<version>\S+)\s+(?<licenses>\d+)\s+(?<expires>.+?)\s+(?<vendor>\S+)(?:\s+Notice:.*)?$", RegexOptions.IgnoreCase, 1000)]
    private static partial Regex OptionIRowExpiresFirstRegex();

    /// <summary>
    /// A null input is the only failure. Every other input gives a snapshot, though it may be
    /// Offline or Unknown.
    /// </summary>
    public Result<ParsedServerSnapshot> Parse(RawProcessOutput output)
    {
        if (output is null)
        {
            return Result<ParsedServerSnapshot>.Failure(Error.NullValue);
        }

        // A timed-out process is reported Offline straight away, and its partial output is not
        // parsed.
        if (output.TimedOut)
        {
            var snapshot = new ParsedServerSnapshot(
                Status: ServerHealthStatus.Offline,
                ServerVersion: null,
                Features: Array.Empty<LicenseFeature>(),
                RawErrorDiagnosis: "Process timed out");
            return Result<ParsedServerSnapshot>.Success(snapshot);
        }

        var stdout = output.StandardOutput ?? string.Empty;
        var stderr = output.StandardError ?? string.Empty;
        // Health and version signals can appear in either stream, so both are searched as one
        // text. Features come from stdout alone.
        var combinedOutput = stdout + "\n" + stderr;

        var health = DetermineHealthStatus(output.ExitCode, combinedOutput, out var diagnosis);
        var version = ExtractVersion(combinedOutput);
        var features = ExtractFeatures(stdout);

        return Result<ParsedServerSnapshot>.Success(
            new ParsedServerSnapshot(health, version, features, diagnosis));
    }

    /// <summary>
    /// The checks run in order of precedence. Lost quorum wins over everything. Up together with
    /// down gives a Warning. Offline phrases win over a plain "UP", so text holding both "license
    /// server UP" and "timed out" is Offline. The exit code is used only when no text signal
    /// matched.
    /// </summary>
    private static ServerHealthStatus DetermineHealthStatus(int exitCode, string text, out string? diagnosis)
    {
        diagnosis = null;

        if (LostQuorumRegex().IsMatch(text))
        {
            diagnosis = "Lost quorum";
            return ServerHealthStatus.Warning;
        }

        bool hasServerUp = ServerUpRegex().IsMatch(text);
        bool hasVendorDown = VendorDownRegex().IsMatch(text);

        if (hasServerUp && hasVendorDown)
        {
            diagnosis = "Vendor daemon down";
            return ServerHealthStatus.Warning;
        }

        if (OfflineSignalRegex().IsMatch(text))
        {
            return ServerHealthStatus.Offline;
        }

        if (hasServerUp)
        {
            return ServerHealthStatus.Online;
        }

        if (exitCode != 0)
        {
            return ServerHealthStatus.Offline;
        }

        return ServerHealthStatus.Unknown;
    }

    private static string? ExtractVersion(string text)
    {
        // The server's own version is preferred. The daemon version is used only when no server
        // line matches, and null is returned if neither matches.
        var match = ServerVersionRegex().Match(text);
        if (match.Success)
        {
            return match.Groups["version"].Value.Trim();
        }

        var vendorMatch = VendorDaemonVersionRegex().Match(text);
        return vendorMatch.Success ? vendorMatch.Groups["version"].Value.Trim() : null;
    }

    private IReadOnlyList<LicenseFeature> ExtractFeatures(string stdout)
    {
        if (string.IsNullOrWhiteSpace(stdout))
        {
            return Array.Empty<LicenseFeature>();
        }

        // 1. Parse Option I increment definitions first
        var incrementMap = ExtractOptionIIncrements(stdout);

        // 2. Parse the structural Option A Users blocks sequentially
        var matches = FeatureHeaderRegex().Matches(stdout);
        var features = new List<LicenseFeature>();
        // Case-insensitive so that it agrees with the comparer of the increment map.
        var processedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        for (var i = 0; i < matches.Count; i++)
        {
            var match = matches[i];
            var featureName = match.Groups["name"].Value.Trim();
            var details = match.Groups["details"].Value;

            var issuedMatch = TotalIssuedRegex().Match(details);
            var inUseMatch = TotalInUseRegex().Match(details);

            // A total that is missing or cannot be read as an int becomes 0 rather than failing
            // the feature.
            var issuedCount = issuedMatch.Success && int.TryParse(issuedMatch.Groups["total"].Value, out var issued) ? issued : 0;
            var inUseCount = inUseMatch.Success && int.TryParse(inUseMatch.Groups["used"].Value, out var inUse) ? inUse : 0;

            // The session text runs from the end of this header to the start of the next header,
            // or to the end of the output. Sessions therefore belong to the nearest header above
            // them.
            var searchStart = match.Index + match.Length;
            var searchEnd = (i + 1 < matches.Count) ? matches[i + 1].Index : stdout.Length;
            var sessionBlock = stdout.Substring(searchStart, searchEnd - searchStart);

            var sessions = ExtractUserSessions(sessionBlock);
            // Borrowed tokens are clamped to the in-use total. For example, linger sessions
            // holding 3 tokens with 2 in use record 2 borrowed.
            var totalBorrowedTokens = sessions.Where(s => s.IsBorrowed).Sum(s => s.TokenCount);

            // With no table row, incrementData stays null, so version, vendor and expiry are null
            // and isPermanent is false.
            incrementMap.TryGetValue(featureName, out var incrementData);

            var result = LicenseFeature.Create(
                featureName,
                issuedCount,
                inUseCount,
                sessions,
                version: incrementData?.Version,
                vendorDaemon: incrementData?.VendorDaemon,
                expirationDate: incrementData?.ExpirationDate,
                borrowedLicenses: Math.Min(totalBorrowedTokens, inUseCount),
                isPermanent: incrementData?.IsPermanent ?? false);

            // A feature that Create rejects is dropped silently. Its name is not recorded, so step
            // 3 can still build it from the table with zero usage.
            if (result.IsSuccess)
            {
                features.Add(result.Value!);
                processedNames.Add(featureName);
            }
        }

        // 3. Inject Option I increments that yield zero active sessions right now
        foreach (var (name, incrementData) in incrementMap)
        {
            if (!processedNames.Contains(name))
            {
                // Issued comes from the table total summed across rows. The name is the grouping
                // key, which keeps the spelling of the first row in its group.
                var result = LicenseFeature.Create(
                    incrementData.Name,
                    incrementData.TotalLicenses,
                    0,
                    Array.Empty<ActiveLicenseSession>(),
                    version: incrementData.Version,
                    vendorDaemon: incrementData.VendorDaemon,
                    expirationDate: incrementData.ExpirationDate,
                    borrowedLicenses: 0,
                    isPermanent: incrementData.IsPermanent);

                if (result.IsSuccess)
                {
                    features.Add(result.Value!);
                    processedNames.Add(name);
                }
            }
        }

        return features;
    }

    private static Dictionary<string, ConsolidatedIncrement> ExtractOptionIIncrements(string stdout)
    {
        var increments = new Dictionary<string, ConsolidatedIncrement>(StringComparer.OrdinalIgnoreCase);
        var headerMatch = OptionITableHeaderRegex().Match(stdout);
        // Output with no table header yields an empty map, and the features then come from the
        // "Users of" blocks alone.
        if (!headerMatch.Success)
        {
            return increments;
        }

        var col4 = headerMatch.Groups["col4"].Value;
        var isExpFirst = col4.StartsWith("exp", StringComparison.OrdinalIgnoreCase);

        var startPos = headerMatch.Index + headerMatch.Length;
        var sectionText = stdout.Substring(startPos);

        // Rows are read after the underscore rule when there is one. Otherwise they are read
        // straight after the header.
        var separatorMatch = OptionITableSeparatorRegex().Match(sectionText);
        if (separatorMatch.Success)
        {
            var sepPos = separatorMatch.Index + separatorMatch.Length;
            sectionText = sectionText.Substring(sepPos);
        }

        var lines = sectionText.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
        var rawRows = new List<RawIncrementRow>();

        foreach (var line in lines)
        {
            var trimmed = line.Trim();
            // Blank lines and rule lines are skipped. Other lines that fail the row regex are
            // ignored, so text after the table is harmless.
            if (string.IsNullOrWhiteSpace(trimmed) || trimmed.StartsWith("___") || trimmed.StartsWith("==="))
            {
                continue;
            }

            var rowMatch = isExpFirst
                ? OptionIRowExpiresFirstRegex().Match(trimmed)
                : OptionIRowVendorFirstRegex().Match(trimmed);

            if (rowMatch.Success)
            {
                var name = rowMatch.Groups["name"].Value.Trim();
                var version = rowMatch.Groups["version"].Value.Trim();
                var licenseCount = int.TryParse(rowMatch.Groups["licenses"].Value, out var lic) ? lic : 0;
                var vendorDaemon = rowMatch.Groups["vendor"].Value.Trim();
                var rawExpiration = rowMatch.Groups["expires"].Value.Trim();

                var (parsedExpiration, isPerm) = ParseExpiration(rawExpiration);

                rawRows.Add(new RawIncrementRow(name, version, licenseCount, vendorDaemon, parsedExpiration, isPerm));
            }
        }

        // A feature can have several rows. Rows with the same name are merged and their license
        // counts are summed.
        var grouped = rawRows.GroupBy(r => r.Name, StringComparer.OrdinalIgnoreCase);
        foreach (var group in grouped)
        {
            var name = group.Key;
            var totalLicenses = group.Sum(r => r.LicenseCount);
            // Picks the highest version that reads as a decimal. Versions that do not parse, such
            // as "1.2.3", sort after numeric ones and are then ordered by descending string. For
            // example, "2.0", "10.5" and "beta" give "10.5".
            var version = group.Select(r => r.Version).OrderByDescending(v => decimal.TryParse(v, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var number) ? number : (decimal?)null).ThenByDescending(v => v, StringComparer.OrdinalIgnoreCase).FirstOrDefault() ?? group.Last().Version;
            // The first non-empty vendor in row order is used.
            var vendorDaemon = group.FirstOrDefault(r => !string.IsNullOrEmpty(r.VendorDaemon))?.VendorDaemon;

            var validExpirations = group.Where(r => r.ExpirationDate.HasValue).Select(r => r.ExpirationDate!.Value).ToList();
            DateTimeOffset? consolidatedExpiration = null;
            var isPermanent = false;

            // The earliest dated expiry wins even when other rows are permanent. The result is
            // permanent only if every row was permanent. A mix of permanent and unreadable rows
            // ends with no expiry and not permanent.
            if (validExpirations.Count > 0)
            {
                consolidatedExpiration = validExpirations.Min();
                isPermanent = false;
            }
            else if (group.All(r => r.IsPermanent))
            {
                consolidatedExpiration = null;
                isPermanent = true;
            }

            increments[name] = new ConsolidatedIncrement(name, version, totalLicenses, vendorDaemon, consolidatedExpiration, isPermanent);
        }

        return increments;
    }

    private static (DateTimeOffset? Expiration, bool IsPermanent) ParseExpiration(string rawExpires)
    {
        var cleanStr = rawExpires.Trim();

        // Sentinels are checked before date parsing, so a permanent marker that looks like a date
        // is never treated as a real expiry.
        if (IsPermanentSentinel(cleanStr))
        {
            return (null, true);
        }

        // Surrounding brackets and quotes are stripped before exact parsing in the invariant
        // culture, which expects English month abbreviations.
        if (DateTimeOffset.TryParseExact(cleanStr.Trim('(', ')', '"', '\''), ExpirationDateFormats, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var dt))
        {
            // The value is rebuilt at midnight with zero offset, so any time-of-day part is
            // dropped.
            return (new DateTimeOffset(dt.Year, dt.Month, dt.Day, 0, 0, 0, TimeSpan.Zero), false);
        }

        // Text that cannot be read gives no expiry and not permanent, which is the same as having
        // no data.
        return (null, false);
    }

    private static bool IsPermanentSentinel(string text)
    {
        // The "permanent" and "no expiration date" checks match anywhere in the text, while the
        // other strings must match exactly. All checks ignore case.
        return text.Contains("permanent", StringComparison.OrdinalIgnoreCase) ||
               text.Contains("no expiration date", StringComparison.OrdinalIgnoreCase) ||
               text.Equals("0", StringComparison.OrdinalIgnoreCase) ||
               text.Equals("1-jan-0", StringComparison.OrdinalIgnoreCase) ||
               text.Equals("0-jan-0", StringComparison.OrdinalIgnoreCase) ||
               text.Equals("1-jan-0000", StringComparison.OrdinalIgnoreCase) ||
               text.Equals("31-dec-9999", StringComparison.OrdinalIgnoreCase);
    }

    private IReadOnlyList<ActiveLicenseSession> ExtractUserSessions(string block)
    {
        var matches = UserSessionRegex().Matches(block);
        if (matches.Count == 0)
        {
            return Array.Empty<ActiveLicenseSession>();
        }

        var sessions = new List<ActiveLicenseSession>(matches.Count);
        // The clock is read once per block, so every session in one feature uses the same
        // reference time.
        var referenceNow = _timeProvider.GetUtcNow();

        foreach (Match m in matches)
        {
            var rawPrefix = m.Groups["prefix"].Value.Trim();
            var (user, host, display) = ParseSessionPrefix(rawPrefix);

            var handle = m.Groups["handle"].Success ? m.Groups["handle"].Value.Trim() : null;
            var rawDate = m.Groups["date"].Value.Trim();

            // With no ", N licenses" suffix, a session holds one token.
            var tokenCount = 1;
            if (m.Groups["tokens"].Success && int.TryParse(m.Groups["tokens"].Value, out var parsedTokens))
            {
                tokenCount = parsedTokens;
            }

            var isBorrowed = false;
            TimeSpan? offlineBorrowDuration = null;

            // Only a linger value with digits marks a session as borrowed. Its number is read as
            // seconds.
            if (m.Groups["linger"].Success)
            {
                var lingerMatch = Regex.Match(m.Groups["linger"].Value, @"\d+");
                if (lingerMatch.Success && int.TryParse(lingerMatch.Value, out var lingerSeconds))
                {
                    isBorrowed = true;
                    offlineBorrowDuration = TimeSpan.FromSeconds(lingerSeconds);
                }
            }

            var checkoutTime = ResolveCheckoutTimestamp(rawDate, referenceNow);

            var sessionResult = ActiveLicenseSession.Create(
                user,
                host,
                checkoutTime,
                tokenCount,
                handle,
                display,
                isBorrowed,
                offlineBorrowDuration);

            // A session that Create rejects is skipped and does not affect the others.
            if (sessionResult.IsSuccess)
            {
                sessions.Add(sessionResult.Value!);
            }
        }

        return sessions;
    }

    private static (string User, string Host, string? Display) ParseSessionPrefix(string rawPrefix)
    {
        // Activated-license lines have a fixed multi-word prefix in place of a user. That literal
        // becomes the user, and the next two tokens become the host and the display.
        if (rawPrefix.StartsWith("ACTIVATED LICENSE(S)", StringComparison.OrdinalIgnoreCase))
        {
            var remainder = rawPrefix.Substring("ACTIVATED LICENSE(S)".Length).Trim();
            var parts = remainder.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var activatedHost = parts.Length > 0 ? parts[0] : "unknown";
            var display = parts.Length > 1 ? parts[1] : null;
            return ("ACTIVATED LICENSE(S)", activatedHost, display);
        }

        // Tokens are split on spaces: the first is the user, the second the host and the third the
        // display. Any further tokens are ignored, and missing ones become "unknown" or null.
        var segments = rawPrefix.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (segments.Length == 0)
        {
            return ("unknown", "unknown", null);
        }

        var user = segments[0];
        var host = segments.Length > 1 ? segments[1] : "unknown";
        var displayStr = segments.Length > 2 ? segments[2] : null;

        return (user, host, displayStr);
    }

    /// <summary>
    /// Checkout times have no year. The current year is used, or the year before when the month is
    /// later than the current month. For example, with the clock in March, "11/20 8:05" resolves to
    /// November of the previous year.
    /// </summary>
    private static DateTimeOffset ResolveCheckoutTimestamp(string rawDate, DateTimeOffset referenceNow)
    {
        var parts = rawDate.Split(' ', StringSplitOptions.None);
        // Any text that does not have the exact "M/D H:MM" shape falls back to the reference time.
        if (parts.Length != 2)
        {
            return referenceNow;
        }

        var dateParts = parts[0].Split('/', StringSplitOptions.None);
        var timeParts = parts[1].Split(':', StringSplitOptions.None);

        if (dateParts.Length != 2 || timeParts.Length != 2)
        {
            return referenceNow;
        }

        if (!int.TryParse(dateParts[0], out var month) ||
            !int.TryParse(dateParts[1], out var day) ||
            !int.TryParse(timeParts[0], out var hour) ||
            !int.TryParse(timeParts[1], out var minute))
        {
            return referenceNow;
        }

        var year = referenceNow.Year;
        if (month > referenceNow.Month)
        {
            year -= 1;
        }

        // Out-of-range parts, such as month 13 or day 30 in February, make DateTime throw. They
        // then fall back to the reference time.
        try
        {
            var checkoutDateTime = new DateTime(year, month, day, hour, minute, 0, DateTimeKind.Unspecified);
            // The offset comes from the reference time, which is zero when the clock is read with
            // GetUtcNow.
            return new DateTimeOffset(checkoutDateTime, referenceNow.Offset);
        }
        catch
        {
            return referenceNow;
        }
    }

    /// <summary>
    /// The formats accept a one- or two-digit day and a two- or four-digit year.
    /// </summary>
    private static readonly string[] ExpirationDateFormats = { "d-MMM-yyyy", "dd-MMM-yyyy", "d-MMM-yy", "dd-MMM-yy" };

    /// <summary>
    /// One table row after parsing. Several of these can share a Name before grouping.
    /// </summary>
    private sealed record RawIncrementRow(string Name, string Version, int LicenseCount, string VendorDaemon, DateTimeOffset? ExpirationDate, bool IsPermanent);

    /// <summary>
    /// One merged row per feature name, looked up case-insensitively by ExtractFeatures.
    /// </summary>
    private sealed record ConsolidatedIncrement(string Name, string Version, int TotalLicenses, string? VendorDaemon, DateTimeOffset? ExpirationDate, bool IsPermanent);
}
