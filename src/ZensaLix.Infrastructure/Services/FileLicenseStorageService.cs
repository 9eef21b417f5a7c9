using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using ZensaLix.Application.Contracts;
using ZensaLix.Domain.Common;
using ZensaLix.Domain.Entities;

namespace ZensaLix.Infrastructure.Services;

/// <summary>
/// Keeps the activated licence text under ApplicationData/ZensaLix, AES-encrypted with a key derived from
/// this machine's hardware fingerprint, and the last verification time in a file beside it.
/// Loading always re-verifies the text, so a hand-written file never passes.
/// </summary>
public sealed class FileLicenseStorageService : ILicenseStorageService
{
    private readonly IHardwareFingerprintGenerator _fingerprintGenerator;
    private readonly ILicenseVerificationService _verificationService;
    private readonly string _licensePath;
    private readonly string _lastVerifiedPath;

    public FileLicenseStorageService(IHardwareFingerprintGenerator fingerprintGenerator, ILicenseVerificationService verificationService)
    {
        _fingerprintGenerator = fingerprintGenerator;
        _verificationService = verificationService;
        var dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ZensaLix");
        _licensePath = Path.Combine(dataDir, "license.dat");
        _lastVerifiedPath = Path.Combine(dataDir, "license-verified.txt");
    }

    /// <inheritdoc />
    public async Task<Result<LicenseCertificate?>> LoadActiveLicenseAsync(CancellationToken cancellationToken = default)
    {
        // No licence file means nothing was ever activated, so this is a successful null rather
        // than a failure.
        if (!File.Exists(_licensePath))
        {
            return Result<LicenseCertificate?>.Success(null);
        }

        string licenseText;
        try
        {
            // The file holds the 16-byte IV followed by the ciphertext, the layout
            // SaveLicenseAsync writes.
            var stored = await File.ReadAllBytesAsync(_licensePath, cancellationToken);
            // The key comes from this machine's fingerprint, so a file from another machine fails
            // to decrypt here.
            using var aes = CreateAes();
            // A file shorter than 16 bytes makes AsSpan throw ArgumentOutOfRangeException, which
            // is an ArgumentException, so it is caught below as corruption.
            licenseText = Encoding.UTF8.GetString(aes.DecryptCbc(stored.AsSpan(16), stored.AsSpan(0, 16)));
        }
        catch (Exception ex) when (ex is CryptographicException or ArgumentException)
        {
            return Result<LicenseCertificate?>.Failure(Error.Failure("License.StorageCorrupted", "The stored license could not be decrypted on this machine."));
        }

        // This is null when no timestamp was ever recorded or the file doesn't parse.
        var lastVerified = await GetLastVerifiedUtcAsync(cancellationToken);
        var verified = _verificationService.VerifyLicenseText(licenseText, _fingerprintGenerator.GenerateFingerprint(), DateTimeOffset.UtcNow, lastVerified);
        return verified.IsFailure
            ? Result<LicenseCertificate?>.Failure(verified.Error)
            : Result<LicenseCertificate?>.Success(verified.Value);
    }

    /// <inheritdoc />
    public async Task<Result<bool>> SaveLicenseAsync(string rawLicenseText, CancellationToken cancellationToken = default)
    {
        using var aes = CreateAes();
        // A fresh random IV on every save means saving the same text twice gives different bytes.
        var iv = RandomNumberGenerator.GetBytes(16);
        var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(rawLicenseText), iv);

        Directory.CreateDirectory(Path.GetDirectoryName(_licensePath)!);
        // This overwrites any earlier licence. The IV goes first so loading can slice it off at a
        // fixed offset.
        await File.WriteAllBytesAsync(_licensePath, [.. iv, .. cipher], cancellationToken);
        return Result<bool>.Success(true);
    }

    /// <inheritdoc />
    public Task<Result<bool>> RemoveLicenseAsync(CancellationToken cancellationToken = default)
    {
        // File.Delete raises no error when the file is absent. The last-verified file is left in
        // place.
        File.Delete(_licensePath);
        return Task.FromResult(Result<bool>.Success(true));
    }

    /// <inheritdoc />
    public async Task<DateTimeOffset?> GetLastVerifiedUtcAsync(CancellationToken cancellationToken = default)
    {
        if (!File.Exists(_lastVerifiedPath))
        {
            return null;
        }

        var text = await File.ReadAllTextAsync(_lastVerifiedPath, cancellationToken);
        // RoundtripKind reads back the "O" text written below. Unparsable text yields null, not an
        // error.
        return DateTimeOffset.TryParse(text.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var value) ? value : null;
    }

    /// <inheritdoc />
    public async Task RecordVerificationTimestampAsync(DateTimeOffset utcNow, CancellationToken cancellationToken = default)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_lastVerifiedPath)!);
        // The "O" format keeps the offset and the fractional seconds.
        await File.WriteAllTextAsync(_lastVerifiedPath, utcNow.ToString("O"), cancellationToken);
    }

    /// <summary>
    /// Builds the AES instance used in both directions. The key is the SHA-256 of a fixed prefix
    /// plus the fingerprint, 32 bytes, so AES-256.
    /// </summary>
    private Aes CreateAes()
    {
        var aes = Aes.Create();
        // Changing the prefix, or any change to the fingerprint, makes every stored licence
        // undecryptable.
        aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes("ZensaLix.License|" + _fingerprintGenerator.GenerateFingerprint().Value));
        return aes;
    }
}
