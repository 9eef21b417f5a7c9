using System.Security.Cryptography;
using System.Text.Json;
using ZensaLix.Application.Contracts;
using ZensaLix.Application.Serialization;
using ZensaLix.Domain.Common;
using ZensaLix.Domain.Entities;
using ZensaLix.Domain.Enums;
using ZensaLix.Domain.ValueObjects;

namespace ZensaLix.Infrastructure.Services;

/// <summary>
/// Verifies product licence texts: base64(LicensePayloadDto JSON) + "." + base64(RSA SHA-256 PKCS#1 v1.5 signature),
/// checked with the product's public key from <c>license-public.pem</c> beside the executable,
/// then bound to this machine and validated by <see cref="LicenseCertificate.Validate"/>.
/// </summary>
public sealed class RsaLicenseVerificationService : ILicenseVerificationService
{
    private static readonly string PublicKeyPath = Path.Combine(AppContext.BaseDirectory, "license-public.pem");

    /// <inheritdoc />
    public Result<LicenseCertificate> VerifyLicenseText(string licenseText, HardwareFingerprint currentHwid, DateTimeOffset utcNow, DateTimeOffset? lastVerifiedUtc = null)
    {
        // Base64 never contains '.', so a valid text splits into exactly two parts. Any other
        // count leaves payload null and reports InvalidFormat.
        var parts = licenseText.Trim().Split('.');
        LicensePayloadDto? payload = null;
        byte[] payloadBytes = [], signature = [];
        try
        {
            if (parts.Length == 2)
            {
                // Both parts are decoded before deserializing. Bad base64 or bad JSON is caught as
                // a format error, not thrown.
                payloadBytes = Convert.FromBase64String(parts[0]);
                signature = Convert.FromBase64String(parts[1]);
                payload = JsonSerializer.Deserialize(payloadBytes, ZensaLixJsonSerializerContext.Default.LicensePayloadDto);
            }
        }
        catch (Exception ex) when (ex is FormatException or JsonException)
        {
            payload = null;
        }

        // An empty second part decodes to an empty array, which is rejected here like a missing
        // signature.
        if (payload is null || signature.Length == 0)
        {
            return Result<LicenseCertificate>.Failure(Error.Failure("License.InvalidFormat", "License text must be base64 payload and base64 signature separated by a dot."));
        }

        // The key file is read on every call and is only looked at after the text's shape has
        // passed.
        if (!File.Exists(PublicKeyPath))
        {
            return Result<LicenseCertificate>.Failure(Error.Failure("License.PublicKeyMissing", $"The product public key '{PublicKeyPath}' is missing; no license can be verified."));
        }

        using var rsa = RSA.Create();
        try
        {
            // ImportFromPem throws ArgumentException when the file contains no usable PEM key.
            rsa.ImportFromPem(File.ReadAllText(PublicKeyPath));
        }
        catch (ArgumentException)
        {
            return Result<LicenseCertificate>.Failure(Error.Failure("License.PublicKeyMissing", $"The product public key '{PublicKeyPath}' is not a valid PEM key."));
        }

        // The signature covers the decoded payload bytes. No payload field is used before this
        // check passes.
        if (!rsa.VerifyData(payloadBytes, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
        {
            return Result<LicenseCertificate>.Failure(Error.Failure("License.InvalidSignature", "License signature is not valid."));
        }

        var fingerprint = HardwareFingerprint.Create(payload.HardwareFingerprint);
        if (fingerprint.IsFailure)
        {
            return Result<LicenseCertificate>.Failure(fingerprint.Error);
        }

        // The tier is cast without a range check. The signature text parts[1] is kept on the
        // certificate.
        var certificate = LicenseCertificate.Create(
            payload.LicenseId,
            payload.CustomerName,
            payload.CustomerEmail,
            fingerprint.Value,
            (LicenseTier)payload.Tier,
            payload.MaxServers,
            payload.IssuedAt,
            payload.ExpiresAt,
            parts[1]);
        if (certificate.IsFailure)
        {
            return certificate;
        }

        // Binding to this machine, expiry and the last verification time are all left to Validate.
        var validation = certificate.Value!.Validate(currentHwid, utcNow, lastVerifiedUtc);
        return validation.IsFailure ? Result<LicenseCertificate>.Failure(validation.Error) : certificate;
    }
}
