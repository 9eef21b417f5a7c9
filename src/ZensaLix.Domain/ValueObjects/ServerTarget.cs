/*
 * Holds a TCP endpoint for a license server written as "port@host". Parse splits the text, reads
 * the port and hands off to Create, which checks the port range and rejects hosts containing
 * whitespace or shell metacharacters. TryParse wraps Parse for callers that only need success or
 * failure, and ToString produces the same "port@host" form.
 */
using System;
using ZensaLix.Domain.Common;

namespace ZensaLix.Domain.ValueObjects;

public readonly record struct ServerTarget
{
    // Safety guardrail: characters forbidden in any administrative argument string
    private static readonly char[] ShellMetacharacters = { ';', '|', '&', '"', '\'', '$', '`', '%', '<', '>', '\n', '\r' };

    /// <summary>
    /// _host stays null in default(ServerTarget); Host maps that to an empty string, and IsEmpty
    /// uses it to recognize the default value.
    /// </summary>
    private readonly string _host;
    
    public string Host => _host ?? string.Empty;
    public int Port { get; }
    public bool IsEmpty => Port == 0 && string.IsNullOrEmpty(_host);

    private ServerTarget(string host, int port)
    {
        _host = host;
        Port = port;
    }

    public static Result<ServerTarget> Create(string host, int port)
    {
        if (port < 1 || port > 65535)
        {
            return Result<ServerTarget>.Failure(Error.Failure("ServerTarget.InvalidPort", $"TCP port must be between 1 and 65535. Received: {port}"));
        }

        if (string.IsNullOrWhiteSpace(host))
        {
            return Result<ServerTarget>.Failure(Error.Failure("ServerTarget.EmptyHost", "License server host cannot be empty."));
        }

        var cleanHost = host.Trim();

        // Only the space character is checked here; newline and carriage return are caught by the
        // metacharacter set below.
        if (cleanHost.Contains(' '))
        {
            return Result<ServerTarget>.Failure(Error.Failure("ServerTarget.HostContainsSpaces", "Server host cannot contain whitespace."));
        }

        if (cleanHost.IndexOfAny(ShellMetacharacters) >= 0)
        {
            return Result<ServerTarget>.Failure(Error.Failure("ServerTarget.InvalidCharacters", "Server host contains forbidden characters or shell metacharacters."));
        }

        return Result<ServerTarget>.Success(new ServerTarget(cleanHost, port));
    }

    public static Result<ServerTarget> Parse(string raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
        {
            return Result<ServerTarget>.Failure(Error.Failure("ServerTarget.EmptyInput", "Server target string cannot be empty."));
        }

        var parts = raw.Split('@');
        // Exactly one '@' is required: "27000@srv01" yields two parts, while "a@b@c" or a string
        // with no '@' fails.
        if (parts.Length != 2)
        {
            return Result<ServerTarget>.Failure(Error.Failure("ServerTarget.InvalidFormat", "Server target must strictly follow the format 'port@host'."));
        }

        var portStr = parts[0].Trim();
        var hostStr = parts[1].Trim();

        // int.TryParse accepts a leading sign, so "-5@host" parses and then fails the range check
        // in Create.
        if (!int.TryParse(portStr, out var port))
        {
            return Result<ServerTarget>.Failure(Error.Failure("ServerTarget.NonNumericPort", $"Port '{portStr}' is not a valid number."));
        }

        return Create(hostStr, port);
    }

    public static bool TryParse(string raw, out ServerTarget target)
    {
        var result = Parse(raw);
        if (result.IsSuccess)
        {
            target = result.Value;
            return true;
        }

        // On failure the out value is default, whose ToString returns an empty string.
        target = default;
        return false;
    }

    public override string ToString() => IsEmpty ? string.Empty : $"{Port}@{Host}";
}
