/*
 * Routes each incoming request, keyed by its Action string, to one private handler that turns the
 * request into calls on application use cases, repositories and services, and returns a
 * BridgeResponse carrying JSON. Most handlers follow the same path: DeserializePayload reads the
 * request's PayloadJson through a source-generated JsonTypeInfo from DesktopBridgeJsonContext, the
 * handler builds a command, a failed Result becomes BridgeResponse.Fail with that error's code and
 * message, and a success value is serialized with the same context. The one piece of shared
 * mutable state is the injected RunnerOptions instance: the check and binary handlers read its
 * configured lmutil path, and the settings handlers overwrite its fields and then write the whole
 * object to settings.json under the ApplicationData folder. Several handlers also write export
 * files to disk and record an audit entry after the main operation succeeds.
 */
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using ZensaLix.Application.Configuration;
using ZensaLix.Application.Contracts;
using ZensaLix.Application.DTOs;
using ZensaLix.Application.UseCases.AdHocCheck;
using ZensaLix.Application.UseCases.AddServer;
using ZensaLix.Application.UseCases.CheckLicense;
using ZensaLix.Application.UseCases.DeleteServer;
using ZensaLix.Application.UseCases.License;
using ZensaLix.Application.UseCases.ToggleServerFavorite;
using ZensaLix.Application.UseCases.UpdateServer;
using ZensaLix.Domain.Entities;
using ZensaLix.Domain.Enums;
using ZensaLix.Domain.Repositories;
using ZensaLix.Domain.ValueObjects;
using ZensaLix.Application.Services;
using ZensaLix.Application.UseCases.Tags;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace ZensaLix.Desktop.Bridge;

/// <summary>
/// Instances keep no per-request state; everything a handler needs comes from the request itself,
/// the injected services, or the RunnerOptions object they all share.
/// </summary>
public sealed class DesktopBridgeDispatcher : IDesktopBridgeDispatcher
{
    private readonly ILicenseServerRepository _serverRepository;
    private readonly ICheckLicenseUseCase _checkLicenseUseCase;
    private readonly IToggleServerFavoriteUseCase _toggleFavoriteUseCase;
    private readonly IAddServerUseCase _addServerUseCase;
    private readonly IDeleteServerUseCase _deleteServerUseCase;
    private readonly IUpdateServerUseCase _updateServerUseCase;
    private readonly IConfigFileService _configFileService;
    private readonly ILicenseBinaryLocator _binaryLocator;
    private readonly IBinaryIntegrityValidator _binaryValidator;
    private readonly IActivityAuditService _auditService;
    private readonly IUserActivityLogRepository _auditRepository;
    /// <summary>
    /// The same RunnerOptions object is read by the check handlers for ConfiguredLmutilPath and
    /// mutated in place by the save-settings handlers, so a saved path is used by the next check
    /// without any reload.
    /// </summary>
    private readonly RunnerOptions _runnerOptions;
    private readonly IAutoUpdaterService _autoUpdaterService;
    private readonly IGetLicenseStatusUseCase _getLicenseStatusUseCase;
    private readonly IActivateLicenseUseCase _activateLicenseUseCase;
    private readonly IRemoveLicenseUseCase _removeLicenseUseCase;
    /// <summary>
    /// When this is null, the server list reports no server as paused and the batch check runs
    /// against every stored server instead of only the active ones.
    /// </summary>
    private readonly IServerQuotaService _quotaService;
    private readonly IAdHocCheckUseCase _adHocCheckUseCase;
    private readonly IAdHocQuotaService _adHocQuotaService;
    private readonly IGetTagCatalogUseCase _getTagCatalogUseCase;
    private readonly IUpsertTagUseCase _upsertTagUseCase;
    private readonly IRenameTagUseCase _renameTagUseCase;
    private readonly IUpdateTagColorUseCase _updateTagColorUseCase;
    private readonly IDeleteTagUseCase _deleteTagUseCase;

    /// <summary>
    /// The first twelve dependencies are used without null checks, while the last twelve default to
    /// null so the dispatcher can be built without them. Each of those optional services is tested
    /// before use: the quota service is treated as "no quota", and every other one makes its
    /// handler return a NotConfigured failure rather than throwing.
    /// </summary>
    public DesktopBridgeDispatcher(
        ILicenseServerRepository serverRepository,
        ICheckLicenseUseCase checkLicenseUseCase,
        IToggleServerFavoriteUseCase toggleFavoriteUseCase,
        IAddServerUseCase addServerUseCase,
        IDeleteServerUseCase deleteServerUseCase,
        IUpdateServerUseCase updateServerUseCase,
        IConfigFileService configFileService,
        ILicenseBinaryLocator binaryLocator,
        IBinaryIntegrityValidator binaryValidator,
        IActivityAuditService auditService,
        IUserActivityLogRepository auditRepository,
        RunnerOptions runnerOptions,
        IAutoUpdaterService autoUpdaterService = null!,
        IGetLicenseStatusUseCase getLicenseStatusUseCase = null!,
        IActivateLicenseUseCase activateLicenseUseCase = null!,
        IRemoveLicenseUseCase removeLicenseUseCase = null!,
        IServerQuotaService quotaService = null!,
        IAdHocCheckUseCase adHocCheckUseCase = null!,
        IAdHocQuotaService adHocQuotaService = null!,
        IGetTagCatalogUseCase getTagCatalogUseCase = null!,
        IUpsertTagUseCase upsertTagUseCase = null!,
        IRenameTagUseCase renameTagUseCase = null!,
        IUpdateTagColorUseCase updateTagColorUseCase = null!,
        IDeleteTagUseCase deleteTagUseCase = null!)
    {
        _serverRepository = serverRepository;
        _checkLicenseUseCase = checkLicenseUseCase;
        _toggleFavoriteUseCase = toggleFavoriteUseCase;
        _addServerUseCase = addServerUseCase;
        _deleteServerUseCase = deleteServerUseCase;
        _updateServerUseCase = updateServerUseCase;
        _configFileService = configFileService;
        _binaryLocator = binaryLocator;
        _binaryValidator = binaryValidator;
        _auditService = auditService;
        _auditRepository = auditRepository;
        _runnerOptions = runnerOptions;
        _autoUpdaterService = autoUpdaterService;
        _getLicenseStatusUseCase = getLicenseStatusUseCase;
        _activateLicenseUseCase = activateLicenseUseCase;
        _removeLicenseUseCase = removeLicenseUseCase;
        _quotaService = quotaService;
        _adHocCheckUseCase = adHocCheckUseCase;
        _adHocQuotaService = adHocQuotaService;
        _getTagCatalogUseCase = getTagCatalogUseCase;
        _upsertTagUseCase = upsertTagUseCase;
        _renameTagUseCase = renameTagUseCase;
        _updateTagColorUseCase = updateTagColorUseCase;
        _deleteTagUseCase = deleteTagUseCase;
    }

    /// <summary>
    /// Entry point for every bridge call. A cancelled token is answered before any handler runs,
    /// the action name selects the handler, and exceptions escaping a handler are turned into
    /// failed responses, so callers receive a BridgeResponse carrying the request's Id rather than
    /// an exception.
    /// </summary>
    public async Task<BridgeResponse> DispatchAsync(BridgeRequest request, CancellationToken cancellationToken = default)
    {
        // Checking before the switch means a request that arrives already cancelled touches no
        // repository, file or service.
        if (cancellationToken.IsCancellationRequested)
        {
            return BridgeResponse.Fail(request.Id, "Desktop.Cancelled", "Operation was cancelled.");
        }

        try
        {
            // Matching is on the exact string, so "GetServers" or "getservers" falls through to
            // the UnknownAction branch. The synchronous handlers (getBinaryStatus,
            // getGlobalSettings, getAppInfo, openFolder) are called without await because they
            // return a BridgeResponse directly.
            return request.Action switch
            {
                "getServers" => await HandleGetServersAsync(request, cancellationToken),
                "checkServer" => await HandleCheckServerAsync(request, cancellationToken),
                "checkAllServers" => await HandleCheckAllServersAsync(request, cancellationToken),
                "adHocCheck" => await HandleAdHocCheckAsync(request, cancellationToken),
                "getAdHocUsage" => await HandleGetAdHocUsageAsync(request, cancellationToken),
                "toggleFavorite" => await HandleToggleFavoriteAsync(request, cancellationToken),
                "importConfig" => await HandleImportConfigAsync(request, cancellationToken),
                "exportConfig" => await HandleExportConfigAsync(request, cancellationToken),
                "getBinaryStatus" => HandleGetBinaryStatus(request),
                "validateBinaryPath" => await HandleValidateBinaryPathAsync(request, cancellationToken),
                "saveBinaryPath" => await HandleSaveBinaryPathAsync(request, cancellationToken),
                "getGlobalSettings" => HandleGetGlobalSettings(request),
                "saveGlobalSettings" => await HandleSaveGlobalSettingsAsync(request, cancellationToken),
                "setServerTimeout" => await HandleSetServerTimeoutAsync(request, cancellationToken),
                "addServer" => await HandleAddServerAsync(request, cancellationToken),
                "deleteServer" => await HandleDeleteServerAsync(request, cancellationToken),
                "updateServer" => await HandleUpdateServerAsync(request, cancellationToken),
                "getAppInfo" => HandleGetAppInfo(request),
                "getAuditLogs" => await HandleGetAuditLogsAsync(request, cancellationToken),
                "exportAuditLogsCsv" => await HandleExportAuditLogsCsvAsync(request, cancellationToken),
                "exportTerminalLog" => await HandleExportTerminalLogAsync(request, cancellationToken),
                "openFolder" => HandleOpenFolder(request),
                "checkForUpdates" => await HandleCheckForUpdatesAsync(request, cancellationToken),
                "applyUpdate" => await HandleApplyUpdateAsync(request, cancellationToken),
                "getLicenseStatus" => await HandleGetLicenseStatusAsync(request, cancellationToken),
                "activateLicense" => await HandleActivateLicenseAsync(request, cancellationToken),
                "removeLicense" => await HandleRemoveLicenseAsync(request, cancellationToken),
                "getTagCatalog" => await HandleGetTagCatalogAsync(request, cancellationToken),
                "upsertTag" => await HandleUpsertTagAsync(request, cancellationToken),
                "renameTag" => await HandleRenameTagAsync(request, cancellationToken),
                "updateTagColor" => await HandleUpdateTagColorAsync(request, cancellationToken),
                "deleteTag" => await HandleDeleteTagAsync(request, cancellationToken),
                _ => BridgeResponse.Fail(request.Id, "Desktop.UnknownAction", $"Unknown bridge action: '{request.Action}'.")
            };
        }
        catch (OperationCanceledException)
        {
            // TaskCanceledException derives from OperationCanceledException, so cancellation
            // observed inside any awaited service also lands here and reports the same code as the
            // early check above.
            return BridgeResponse.Fail(request.Id, "Desktop.Cancelled", "Operation was cancelled.");
        }
        catch (MissingPayloadException ex)
        {
            // Raised only by DeserializePayload when the payload is blank or deserializes to null,
            // so the message names the action that needed a payload.
            return BridgeResponse.Fail(request.Id, "Desktop.MissingPayload", ex.Message);
        }
        catch (JsonException ex)
        {
            // Malformed JSON, or JSON whose shape does not fit the payload type, surfaces here
            // from JsonSerializer.Deserialize with the serializer's own message.
            return BridgeResponse.Fail(request.Id, "Desktop.MalformedPayload", ex.Message);
        }
        catch (Exception ex)
        {
            // Catch-all for any other failure, including file IO errors from handlers that do not
            // catch their own, such as the terminal log export, and exceptions from Task.WhenAll
            // in the batch check.
            return BridgeResponse.Fail(request.Id, "Desktop.UnexpectedError", ex.Message);
        }
    }

    /// <summary>
    /// Returns every stored server as a DesktopServerItemDto list; it reads no payload, so it works
    /// with an empty PayloadJson.
    /// </summary>
    private async Task<BridgeResponse> HandleGetServersAsync(BridgeRequest request, CancellationToken cancellationToken)
    {
        var servers = await _serverRepository.GetAllAsync(cancellationToken);

        // The quota is evaluated once for the whole list, not per server, and stays null when no
        // quota service is injected.
        ServerQuotaEvaluation? quota = null;
        if (_quotaService is not null)
        {
            quota = await _quotaService.EvaluateQuotaAsync(cancellationToken);
        }

        var dtos = servers.Select(s =>
        {
            // The custom timeout is sent as whole seconds; the int cast truncates, so 90.7 seconds
            // is reported as 90. The paused flag is true only when a quota was evaluated and lists
            // this server's Id among its paused ids.
            return new DesktopServerItemDto(
                s.Id,
                s.Target.ToString(),
                s.Target.Host,
                s.Target.Port,
                s.DisplayName,
                s.Scope,
                s.Status,
                s.IsFavorite,
                s.LastCheckedAt,
                s.CustomTimeout.HasValue ? (int)s.CustomTimeout.Value.TotalSeconds : null,
                quota != null && quota.PausedServerIds.Contains(s.Id),
                s.Tags.Select(t => new ServerTagDto(t.Name, t.Color)).ToList(),
                s.Aliases);
        }).ToList();

        // The explicit type argument lets the List produced above match the JsonTypeInfo generated
        // for IReadOnlyList<DesktopServerItemDto>.
        var json = JsonSerializer.Serialize<IReadOnlyList<DesktopServerItemDto>>(dtos, DesktopBridgeJsonContext.Default.IReadOnlyListDesktopServerItemDto);
        return BridgeResponse.Ok(request.Id, json);
    }

    /// <summary>
    /// Checks one license server, chosen either by a stored server id or by a target string, and
    /// returns the single LicenseCheckResponseDto.
    /// </summary>
    private async Task<BridgeResponse> HandleCheckServerAsync(BridgeRequest request, CancellationToken cancellationToken)
    {
        var payload = DeserializePayload(request, DesktopBridgeJsonContext.Default.CheckServerPayload);

        // An id that is blank or not a valid GUID is left as null instead of producing an error,
        // so the request still reaches the use case; the same happens for a target that
        // ServerTarget.TryParse rejects.
        Guid? serverId = null;
        if (!string.IsNullOrWhiteSpace(payload.ServerId) && Guid.TryParse(payload.ServerId, out var parsedId))
        {
            serverId = parsedId;
        }

        ServerTarget? adHocTarget = null;
        if (!string.IsNullOrWhiteSpace(payload.Target) && ServerTarget.TryParse(payload.Target, out var t))
        {
            adHocTarget = t;
        }

        // Vendor and timeout are never overridden from this path, the lmutil path always comes
        // from the shared RunnerOptions, and IsAdHoc is false even when only a target was given;
        // ad hoc checks go through the separate adHocCheck action.
        var command = new CheckLicenseCommand(
            ServerId: serverId,
            Target: adHocTarget,
            Vendor: null,
            TimeoutOverride: null,
            LmutilPathOverride: _runnerOptions.ConfiguredLmutilPath,
            IsAdHoc: false);
            
        var result = await _checkLicenseUseCase.ExecuteAsync(command, cancellationToken);

        // Whatever the use case decides about a missing or unknown server comes back here as a
        // failed Result and is passed through with its own code.
        if (!result.IsSuccess)
        {
            return BridgeResponse.Fail(request.Id, result.Error.Code, result.Error.Message);
        }

        var json = JsonSerializer.Serialize(result.Value, DesktopBridgeJsonContext.Default.LicenseCheckResponseDto);
        return BridgeResponse.Ok(request.Id, json);
    }

    /// <summary>
    /// Runs a check against a host and port that need not be stored, through its own use case, and
    /// returns its AdHocCheckResponseDto.
    /// </summary>
    private async Task<BridgeResponse> HandleAdHocCheckAsync(BridgeRequest request, CancellationToken cancellationToken)
    {
        // The null check comes before payload parsing, so an unconfigured service reports
        // AdHoc.NotConfigured even when the payload is missing or malformed.
        if (_adHocCheckUseCase is null)
        {
            return BridgeResponse.Fail(request.Id, "AdHoc.NotConfigured", "AdHocCheckUseCase is not configured.");
        }

        var payload = DeserializePayload(request, DesktopBridgeJsonContext.Default.AdHocCheckPayload);
        // Host and Port are handed over exactly as deserialized; any validation of them belongs to
        // the use case.
        var command = new AdHocCheckCommand(
            payload.Host,
            payload.Port,
            _runnerOptions.ConfiguredLmutilPath);

        var result = await _adHocCheckUseCase.ExecuteAsync(command, cancellationToken);

        if (!result.IsSuccess)
        {
            return BridgeResponse.Fail(request.Id, result.Error.Code, result.Error.Message);
        }

        var json = JsonSerializer.Serialize(result.Value, DesktopBridgeJsonContext.Default.AdHocCheckResponseDto);
        return BridgeResponse.Ok(request.Id, json);
    }

    /// <summary>
    /// Reports current ad hoc usage as an AdHocUsageDto; no payload is read.
    /// </summary>
    private async Task<BridgeResponse> HandleGetAdHocUsageAsync(BridgeRequest request, CancellationToken cancellationToken)
    {
        if (_adHocQuotaService is null)
        {
            return BridgeResponse.Fail(request.Id, "AdHoc.NotConfigured", "AdHocQuotaService is not configured.");
        }

        var usage = await _adHocQuotaService.GetUsageAsync(cancellationToken);
        var json = JsonSerializer.Serialize(usage, DesktopBridgeJsonContext.Default.AdHocUsageDto);
        return BridgeResponse.Ok(request.Id, json);
    }

    /// <summary>
    /// Checks all eligible stored servers concurrently, keeps only the successful results, writes
    /// one audit entry summarising the batch and returns the successful DTOs.
    /// </summary>
    private async Task<BridgeResponse> HandleCheckAllServersAsync(BridgeRequest request, CancellationToken cancellationToken)
    {
        var servers = await _serverRepository.GetAllAsync(cancellationToken);

        IReadOnlyList<LicenseServer> eligibleServers = servers;
        int pausedCount = 0;

        // With a quota service, only servers whose Id is in ActiveServerIds are checked, and the
        // rest are counted as paused. Example: 10 servers with 7 active leaves 7 eligible and
        // pausedCount 3.
        if (_quotaService is not null)
        {
            var quota = await _quotaService.EvaluateQuotaAsync(cancellationToken);
            eligibleServers = servers.Where(s => quota.ActiveServerIds.Contains(s.Id)).ToList();
            pausedCount = servers.Count - eligibleServers.Count;
        }

        // ToList starts every check at once, one task per eligible server, so the checks run in
        // parallel instead of one after another.
        var checkTasks = eligibleServers.Select(s =>
        {
            var command = new CheckLicenseCommand(s.Id, null, null, null, _runnerOptions.ConfiguredLmutilPath, false);
            return _checkLicenseUseCase.ExecuteAsync(command, cancellationToken);
        }).ToList();

        // If any check throws rather than returning a failed Result, WhenAll rethrows and
        // DispatchAsync turns it into a failure, so neither the audit entry nor the partial
        // results are produced.
        var results = await Task.WhenAll(checkTasks);
        // Failed Results are dropped without detail, so the caller sees only successful checks and
        // must compare counts to notice failures.
        var dtoList = results.Where(r => r.IsSuccess).Select(r => r.Value).ToList();

        // Continuing the example above with 5 successful checks gives "Batch check executed for 7
        // active servers (5 succeeded, 3 paused by quota skipped)." Without paused servers, the
        // second form uses the full server count, which then equals the eligible count.
        string message = pausedCount > 0
            ? $"Batch check executed for {eligibleServers.Count} active servers ({dtoList.Count} succeeded, {pausedCount} paused by quota skipped)."
            : $"Batch check executed for {servers.Count} servers ({dtoList.Count} succeeded).";

        // The batch is logged as succeeded whatever the individual check outcomes, with the fixed
        // target label "All Servers".
        await _auditService.LogActionAsync(
            ActivityActionKind.ManualCheckExecuted,
            message,
            "All Servers",
            true,
            null,
            cancellationToken);

        var json = JsonSerializer.Serialize<IReadOnlyList<LicenseCheckResponseDto>>(dtoList, DesktopBridgeJsonContext.Default.IReadOnlyListLicenseCheckResponseDto);
        return BridgeResponse.Ok(request.Id, json);
    }

    /// <summary>
    /// Flips the favorite flag of one server; on success the response carries no JSON, so the
    /// caller must reload the list to see the new state.
    /// </summary>
    private async Task<BridgeResponse> HandleToggleFavoriteAsync(BridgeRequest request, CancellationToken cancellationToken)
    {
        var payload = DeserializePayload(request, DesktopBridgeJsonContext.Default.ToggleFavoritePayload);

        // Unlike the single check, an unparsable id here is rejected with Desktop.InvalidServerId
        // before the use case is called.
        if (!Guid.TryParse(payload.ServerId, out var serverId))
        {
            return BridgeResponse.Fail(request.Id, "Desktop.InvalidServerId", "Invalid server GUID provided.");
        }

        var result = await _toggleFavoriteUseCase.ExecuteAsync(
            new ToggleServerFavoriteCommand(serverId), cancellationToken);

        if (!result.IsSuccess)
        {
            return BridgeResponse.Fail(request.Id, result.Error.Code, result.Error.Message);
        }

        return BridgeResponse.Ok(request.Id, null);
    }

    /// <summary>
    /// Imports configuration text sent in the payload, audits the counts, and returns the
    /// ConfigImportReport.
    /// </summary>
    private async Task<BridgeResponse> HandleImportConfigAsync(BridgeRequest request, CancellationToken cancellationToken)
    {
        var payload = DeserializePayload(request, DesktopBridgeJsonContext.Default.ImportConfigPayload);

        // The text is re-encoded as UTF-8 bytes because the config service reads from a stream;
        // the using declaration disposes the stream when the method returns.
        using var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(payload.Content));
        var result = await _configFileService.ImportFromStreamAsync(stream, cancellationToken);

        if (!result.IsSuccess)
        {
            return BridgeResponse.Fail(request.Id, result.Error.Code, result.Error.Message);
        }

        // Only a successful import is audited. The target is the fixed label "Config.txt", not a
        // real path, because the content arrived inline.
        await _auditService.LogActionAsync(
            ActivityActionKind.ConfigImported,
            $"Imported configuration ({result.Value.SuccessfullyImported} servers imported, {result.Value.DuplicatesIgnored} duplicates skipped).",
            "Config.txt",
            true,
            null,
            cancellationToken);

        var json = JsonSerializer.Serialize(result.Value, DesktopBridgeJsonContext.Default.ConfigImportReport);
        return BridgeResponse.Ok(request.Id, json);
    }

    /// <summary>
    /// Builds the configuration text, writes it to a timestamped file, audits the export, and
    /// returns the full path as a JSON string.
    /// </summary>
    private async Task<BridgeResponse> HandleExportConfigAsync(BridgeRequest request, CancellationToken cancellationToken)
    {
        var result = await _configFileService.ExportToStringAsync(cancellationToken);
        if (!result.IsSuccess)
        {
            return BridgeResponse.Fail(request.Id, result.Error.Code, result.Error.Message);
        }

        // Falls back to a ZensaLix folder under ApplicationData when the Documents folder is
        // unknown or missing; this fallback is the same folder that holds settings.json.
        string documentsDir = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        if (string.IsNullOrEmpty(documentsDir) || !Directory.Exists(documentsDir))
        {
            documentsDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ZensaLix");
        }

        // Local time to the second, e.g. zensalix-config-20240131-142500.txt for 14:25:00 on that
        // day.
        string fileName = $"zensalix-config-{DateTime.Now:yyyyMMdd-HHmmss}.txt";
        string fullPath = Path.Combine(documentsDir, fileName);

        try
        {
            // The Config.txt content is written as UTF-8; any write error is caught here and
            // reported as Config.ExportError, and in that case no audit entry is written.
            await File.WriteAllTextAsync(fullPath, result.Value, System.Text.Encoding.UTF8, cancellationToken);
        }
        catch (Exception ex)
        {
            return BridgeResponse.Fail(request.Id, "Config.ExportError", "Failed to write exported Config.txt to disk: " + ex.Message);
        }

        await _auditService.LogActionAsync(
            ActivityActionKind.ConfigExported,
            $"Exported configuration to '{fileName}'.",
            fullPath,
            true,
            null,
            cancellationToken);

        // The path is serialized as a JSON string, so the caller receives it quoted and escaped,
        // not as raw text.
        var json = JsonSerializer.Serialize(fullPath, DesktopBridgeJsonContext.Default.String);
        return BridgeResponse.Ok(request.Id, json);
    }

    /// <summary>
    /// Reports where the lmutil binary would be found, giving the locator the configured path from
    /// RunnerOptions, which may be null. Runs synchronously and needs no payload.
    /// </summary>
    private BridgeResponse HandleGetBinaryStatus(BridgeRequest request)
    {
        var result = _binaryLocator.LocateBinary(_runnerOptions.ConfiguredLmutilPath);
        var json = JsonSerializer.Serialize(result, DesktopBridgeJsonContext.Default.BinaryResolutionResult);
        return BridgeResponse.Ok(request.Id, json);
    }

    /// <summary>
    /// Reports version and runtime details plus the expected database location; the path is only
    /// computed and is not checked for existence.
    /// </summary>
    private BridgeResponse HandleGetAppInfo(BridgeRequest request)
    {
        string databasePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ZensaLix", "zensalix.db");

        var asmVersion = typeof(DesktopBridgeDispatcher).Assembly.GetName().Version?.ToString(3) ?? "1.1.0";
        var info = new AppInfoDto(
            AppVersion: asmVersion,
            DotNetVersion: RuntimeInformation.FrameworkDescription,
            OsVersion: RuntimeInformation.OSDescription,
            Architecture: RuntimeInformation.ProcessArchitecture.ToString(),
            DatabasePath: databasePath);

        var json = JsonSerializer.Serialize(info, DesktopBridgeJsonContext.Default.AppInfoDto);
        return BridgeResponse.Ok(request.Id, json);
    }

    /// <summary>
    /// Checks a candidate binary path without saving it; the second argument passed to the
    /// validator is null.
    /// </summary>
    private async Task<BridgeResponse> HandleValidateBinaryPathAsync(BridgeRequest request, CancellationToken cancellationToken)
    {
        var payload = DeserializePayload(request, DesktopBridgeJsonContext.Default.ValidateBinaryPathPayload);
        var validationResult = await _binaryValidator.ValidateIntegrityAsync(payload.Path, null, cancellationToken);

        // The response is Ok even when the binary fails validation; the verdict travels inside the
        // serialized BinaryValidationResult for the caller to inspect.
        var json = JsonSerializer.Serialize(validationResult, DesktopBridgeJsonContext.Default.BinaryValidationResult);
        return BridgeResponse.Ok(request.Id, json);
    }

    /// <summary>
    /// Saves the lmutil path, applying it immediately to the shared options and persisting all
    /// options to disk.
    /// </summary>
    private async Task<BridgeResponse> HandleSaveBinaryPathAsync(BridgeRequest request, CancellationToken cancellationToken)
    {
        var payload = DeserializePayload(request, DesktopBridgeJsonContext.Default.SaveBinaryPathPayload);

        // Blank or whitespace input clears the configured path, making it null so the locator
        // falls back to its own search; otherwise the path is trimmed first.
        _runnerOptions.ConfiguredLmutilPath = string.IsNullOrWhiteSpace(payload.Path) ? null : payload.Path.Trim();

        // Persist settings to disk
        SavePersistentSettings();

        // Logged under the TimeoutSettingsChanged kind, with the untrimmed payload path as the
        // target.
        await _auditService.LogActionAsync(
            ActivityActionKind.TimeoutSettingsChanged,
            "Updated lmutil binary path.",
            payload.Path,
            true,
            null,
            cancellationToken);

        return BridgeResponse.Ok(request.Id, null);
    }

    /// <summary>
    /// Returns the current in-memory RunnerOptions serialized as-is, including any values changed
    /// earlier by the save handlers.
    /// </summary>
    private BridgeResponse HandleGetGlobalSettings(BridgeRequest request)
    {
        var json = JsonSerializer.Serialize(_runnerOptions, DesktopBridgeJsonContext.Default.RunnerOptions);
        return BridgeResponse.Ok(request.Id, json);
    }

    /// <summary>
    /// Applies timeout, alert and optional lmutil path settings to the shared options, persists
    /// them, and audits the change.
    /// </summary>
    private async Task<BridgeResponse> HandleSaveGlobalSettingsAsync(BridgeRequest request, CancellationToken cancellationToken)
    {
        var payload = DeserializePayload(request, DesktopBridgeJsonContext.Default.SaveSettingsPayload);

        // DefaultTimeoutSeconds is converted without range checks, so whatever number arrives
        // becomes the default timeout.
        _runnerOptions.DefaultTimeout = TimeSpan.FromSeconds(payload.DefaultTimeoutSeconds);
        _runnerOptions.EnableTimeout = payload.EnableTimeout;
        _runnerOptions.ExpirationAlertDays = payload.ExpirationAlertDays;

        // A null LmutilPath leaves the existing path untouched, an empty or whitespace string
        // clears it, and any other value is stored trimmed, so the UI can save timeouts without
        // resending the path.
        if (payload.LmutilPath is not null)
        {
            _runnerOptions.ConfiguredLmutilPath = string.IsNullOrWhiteSpace(payload.LmutilPath) ? null : payload.LmutilPath.Trim();
        }

        // Persist settings to disk
        SavePersistentSettings();

        await _auditService.LogActionAsync(
            ActivityActionKind.TimeoutSettingsChanged,
            $"Saved global settings. DefaultTimeout: {payload.DefaultTimeoutSeconds}s, TimeoutEnabled: {payload.EnableTimeout}.",
            payload.LmutilPath,
            true,
            null,
            cancellationToken);

        return BridgeResponse.Ok(request.Id, null);
    }

    /// <summary>
    /// Writes the entire RunnerOptions object to settings.json in the ZensaLix ApplicationData
    /// folder, creating the folder first if needed. The write is synchronous and overwrites the
    /// previous file.
    /// </summary>
    private void SavePersistentSettings()
    {
        // Any failure is swallowed, so the calling handler still reports success and the new
        // settings remain in memory for this session even if they did not reach disk.
        try
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ZensaLix");
            Directory.CreateDirectory(folder);
            string filePath = Path.Combine(folder, "settings.json");
            string json = JsonSerializer.Serialize(_runnerOptions, DesktopBridgeJsonContext.Default.RunnerOptions);
            File.WriteAllText(filePath, json, System.Text.Encoding.UTF8);
        }
        catch (Exception)
        {
            // Ignore background save exceptions in desktop setups
        }
    }

    /// <summary>
    /// Sets or clears one server's custom timeout, saves the server, and audits the change.
    /// </summary>
    private async Task<BridgeResponse> HandleSetServerTimeoutAsync(BridgeRequest request, CancellationToken cancellationToken)
    {
        var payload = DeserializePayload(request, DesktopBridgeJsonContext.Default.SetTimeoutPayload);
        if (!Guid.TryParse(payload.ServerId, out var serverId))
        {
            return BridgeResponse.Fail(request.Id, "Desktop.InvalidServerId", "Invalid server GUID provided.");
        }

        // The server is loaded, changed and written back with UpsertAsync, so the entity's own
        // SetCustomTimeout rules are applied before anything is stored.
        var server = await _serverRepository.GetByIdAsync(serverId, cancellationToken);
        if (server is null)
        {
            return BridgeResponse.Fail(request.Id, "Server.NotFound", "The license server was not found in database.");
        }

        // A missing Seconds value becomes null, which clears the custom timeout; for example
        // Seconds 45 becomes a 45-second TimeSpan.
        TimeSpan? customTimeout = payload.Seconds.HasValue ? TimeSpan.FromSeconds(payload.Seconds.Value) : null;
        var result = server.SetCustomTimeout(customTimeout);

        // SetCustomTimeout can refuse a value, and the refusal is returned before the repository
        // is touched.
        if (!result.IsSuccess)
        {
            return BridgeResponse.Fail(request.Id, result.Error.Code, result.Error.Message);
        }

        var upsertResult = await _serverRepository.UpsertAsync(server, cancellationToken);
        if (!upsertResult.IsSuccess)
        {
            return BridgeResponse.Fail(request.Id, upsertResult.Error.Code, upsertResult.Error.Message);
        }

        await _auditService.LogActionAsync(
            ActivityActionKind.ServerUpdated,
            $"Set custom timeout of {payload.Seconds}s for server '{server.DisplayName}'.",
            server.Target.ToString(),
            true,
            null,
            cancellationToken);

        return BridgeResponse.Ok(request.Id, null);
    }

    /// <summary>
    /// Returns one page of audit entries plus the total count for the same filter.
    /// </summary>
    private async Task<BridgeResponse> HandleGetAuditLogsAsync(BridgeRequest request, CancellationToken cancellationToken)
    {
        var payload = DeserializePayload(request, DesktopBridgeJsonContext.Default.GetAuditLogsPayload);

        // Out-of-range paging is clamped instead of rejected: PageNumber 0 becomes 1, PageSize 500
        // becomes 100 and PageSize 0 becomes 1.
        int pageNumber = Math.Max(1, payload.PageNumber);
        int pageSize = Math.Clamp(payload.PageSize, 1, 100);
        // The filter arrives as an int and is cast straight to ActivityActionKind; the cast itself
        // does not check that the number is a defined member.
        ActivityActionKind? filter = payload.ActionFilter.HasValue ? (ActivityActionKind)payload.ActionFilter.Value : null;

        // Count and page are two separate repository calls using the same filter, so the total
        // reflects every matching entry, not just the returned page.
        int totalCount = await _auditRepository.GetTotalCountAsync(filter, cancellationToken);
        var entities = await _auditRepository.GetPagedAsync(pageNumber, pageSize, filter, cancellationToken);

        var items = entities.Select(log => new AuditLogItemDto(
            log.Id,
            log.Timestamp,
            (int)log.Action,
            log.Description,
            log.Operator,
            log.Succeeded,
            log.Target,
            log.DetailsJson))
        .ToList();

        var dto = new PagedAuditLogsDto(items, totalCount, pageNumber, pageSize);
        var json = JsonSerializer.Serialize(dto, DesktopBridgeJsonContext.Default.PagedAuditLogsDto);
        return BridgeResponse.Ok(request.Id, json);
    }

    /// <summary>
    /// Saves raw lmutil output sent by the caller to a timestamped text file and returns its path;
    /// no audit entry is written.
    /// </summary>
    private async Task<BridgeResponse> HandleExportTerminalLogAsync(BridgeRequest request, CancellationToken cancellationToken)
    {
        var payload = DeserializePayload(request, DesktopBridgeJsonContext.Default.ExportTerminalLogPayload);

        string documentsDir = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        if (string.IsNullOrEmpty(documentsDir) || !Directory.Exists(documentsDir))
        {
            documentsDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ZensaLix");
        }

        // Characters that are invalid in file names become separators, so "srv:01/a" turns into
        // "srv_01_a" before being placed in the file name.
        string safeName = string.Join("_", payload.ServerName.Split(Path.GetInvalidFileNameChars()));
        string fileName = $"lmutil_{safeName}_{DateTime.Now:yyyyMMdd-HHmmss}.txt";
        string fullPath = Path.Combine(documentsDir, fileName);

        // Unlike the config export, a write error here is not caught locally and reaches the
        // general catch in DispatchAsync as Desktop.UnexpectedError.
        await File.WriteAllTextAsync(fullPath, payload.RawOutput, cancellationToken);

        var json = JsonSerializer.Serialize(fullPath, DesktopBridgeJsonContext.Default.String);
        return BridgeResponse.Ok(request.Id, json);
    }

    /// <summary>
    /// Exports the whole audit log to a timestamped CSV file through the audit service and returns
    /// the file path; no payload is read.
    /// </summary>
    private async Task<BridgeResponse> HandleExportAuditLogsCsvAsync(BridgeRequest request, CancellationToken cancellationToken)
    {
        string documentsDir = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        if (string.IsNullOrEmpty(documentsDir) || !Directory.Exists(documentsDir))
        {
            documentsDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ZensaLix");
        }

        string fileName = $"zensalix-audit-{DateTime.Now:yyyyMMdd-HHmmss}.csv";
        string fullPath = Path.Combine(documentsDir, fileName);

        var exportResult = await _auditService.ExportToCsvFileAsync(fullPath, cancellationToken);
        // The service's own error is discarded and replaced by a fixed Audit.ExportError message.
        if (exportResult.IsFailure)
        {
            return BridgeResponse.Fail(request.Id, "Audit.ExportError", "Failed to export audit logs to CSV. Please check file permissions or close the file if it is currently open.");
        }

        var json = JsonSerializer.Serialize(fullPath, DesktopBridgeJsonContext.Default.String);
        return BridgeResponse.Ok(request.Id, json);
    }

    /// <summary>
    /// Creates a server from the payload and returns it in the same DTO shape as the server list,
    /// so the caller can add it without reloading.
    /// </summary>
    private async Task<BridgeResponse> HandleAddServerAsync(BridgeRequest request, CancellationToken cancellationToken)
    {
        var payload = DeserializePayload(request, DesktopBridgeJsonContext.Default.AddServerPayload);

        // All fields are passed through unchanged; validation and duplicate handling belong to the
        // add-server use case.
        var command = new AddServerCommand(
            payload.DisplayName,
            payload.Host,
            payload.Port,
            payload.Scope,
            payload.CustomTimeoutSeconds,
            payload.IsFavorite,
            payload.Aliases,
            payload.Tags);

        var result = await _addServerUseCase.ExecuteAsync(command, cancellationToken);

        if (!result.IsSuccess)
        {
            return BridgeResponse.Fail(request.Id, result.Error.Code, result.Error.Message);
        }

        var server = result.Value;
        // The paused flag is always false here because no quota is evaluated for a newly added
        // server; the next getServers call computes the real value.
        var item = new DesktopServerItemDto(
            server.Id,
            server.Target.ToString(),
            server.Target.Host,
            server.Target.Port,
            server.DisplayName,
            server.Scope,
            server.Status,
            server.IsFavorite,
            server.LastCheckedAt,
            server.CustomTimeout.HasValue ? (int)server.CustomTimeout.Value.TotalSeconds : null,
            false,
            server.Tags.Select(t => new ServerTagDto(t.Name, t.Color)).ToList(),
            server.Aliases);

        var json = JsonSerializer.Serialize(item, DesktopBridgeJsonContext.Default.DesktopServerItemDto);
        return BridgeResponse.Ok(request.Id, json);
    }

    /// <summary>
    /// Deletes one server by id and returns the JSON literal true on success.
    /// </summary>
    private async Task<BridgeResponse> HandleDeleteServerAsync(BridgeRequest request, CancellationToken cancellationToken)
    {
        var payload = DeserializePayload(request, DesktopBridgeJsonContext.Default.DeleteServerPayload);

        if (!Guid.TryParse(payload.ServerId, out var serverId))
        {
            return BridgeResponse.Fail(request.Id, "Desktop.InvalidServerId", "Invalid server GUID provided.");
        }

        var result = await _deleteServerUseCase.ExecuteAsync(new DeleteServerCommand(serverId), cancellationToken);

        if (!result.IsSuccess)
        {
            return BridgeResponse.Fail(request.Id, result.Error.Code, result.Error.Message);
        }

        return BridgeResponse.Ok(request.Id, "true");
    }

    /// <summary>
    /// Updates a stored server from the payload and returns the updated server in list DTO form.
    /// </summary>
    private async Task<BridgeResponse> HandleUpdateServerAsync(BridgeRequest request, CancellationToken cancellationToken)
    {
        var payload = DeserializePayload(request, DesktopBridgeJsonContext.Default.UpdateServerPayload);

        if (!Guid.TryParse(payload.ServerId, out var serverId))
        {
            return BridgeResponse.Fail(request.Id, "Desktop.InvalidServerId", "Invalid server GUID provided.");
        }

        // IsFavorite is not part of the update command, so favorites change only through
        // toggleFavorite.
        var command = new UpdateServerCommand(
            serverId,
            payload.DisplayName,
            payload.Host,
            payload.Port,
            payload.Scope,
            payload.CustomTimeoutSeconds,
            payload.Aliases,
            payload.Tags);

        var result = await _updateServerUseCase.ExecuteAsync(command, cancellationToken);

        if (!result.IsSuccess)
        {
            return BridgeResponse.Fail(request.Id, result.Error.Code, result.Error.Message);
        }

        var server = result.Value;
        // As with adding, the paused flag is fixed at false rather than read from the quota
        // service.
        var item = new DesktopServerItemDto(
            server.Id,
            server.Target.ToString(),
            server.Target.Host,
            server.Target.Port,
            server.DisplayName,
            server.Scope,
            server.Status,
            server.IsFavorite,
            server.LastCheckedAt,
            server.CustomTimeout.HasValue ? (int)server.CustomTimeout.Value.TotalSeconds : null,
            false,
            server.Tags.Select(t => new ServerTagDto(t.Name, t.Color)).ToList(),
            server.Aliases);

        var json = JsonSerializer.Serialize(item, DesktopBridgeJsonContext.Default.DesktopServerItemDto);
        return BridgeResponse.Ok(request.Id, json);
    }

    /// <summary>
    /// Opens a file or folder in Windows Explorer: a file path starts Explorer with /select so that
    /// file is highlighted, and a folder path opens the folder itself.
    /// </summary>
    private BridgeResponse HandleOpenFolder(BridgeRequest request)
    {
        var payload = DeserializePayload(request, DesktopBridgeJsonContext.Default.OpenFolderPayload);

        if (string.IsNullOrWhiteSpace(payload.Path))
        {
            return BridgeResponse.Fail(request.Id, "Desktop.InvalidPath", "Path cannot be empty.");
        }

        try
        {
            // GetFullPath resolves a relative path against the process working directory; invalid
            // path strings throw here and are caught below as Desktop.OpenFolderFailed.
            string fullPath = Path.GetFullPath(payload.Path.Trim());

            if (File.Exists(fullPath))
            {
                ProcessStartInfo psi = new ProcessStartInfo
                {
                    FileName = "explorer.exe",
                    Arguments = $"/select,\"{fullPath}\"",
                    UseShellExecute = true
                };
                Process.Start(psi);
            }
            else if (Directory.Exists(fullPath))
            {
                ProcessStartInfo psi = new ProcessStartInfo
                {
                    FileName = "explorer.exe",
                    Arguments = $"\"{fullPath}\"",
                    UseShellExecute = true
                };
                Process.Start(psi);
            }
            else
            {
                // Neither a file nor a folder exists at the path, so nothing is launched.
                return BridgeResponse.Fail(request.Id, "Desktop.PathNotFound", "The specified file or directory does not exist.");
            }

            // Success only means Explorer was started; the response does not wait for or check the
            // Explorer process.
            return BridgeResponse.Ok(request.Id, "true");
        }
        catch (Exception ex)
        {
            return BridgeResponse.Fail(request.Id, "Desktop.OpenFolderFailed", ex.Message);
        }
    }

    /// <summary>
    /// Asks the updater whether a newer release exists and maps its result field by field into an
    /// UpdateStatusDto.
    /// </summary>
    private async Task<BridgeResponse> HandleCheckForUpdatesAsync(BridgeRequest request, CancellationToken cancellationToken)
    {
        if (_autoUpdaterService is null)
        {
            return BridgeResponse.Fail(request.Id, "Updater.NotConfigured", "AutoUpdaterService is not configured.");
        }

        var result = await _autoUpdaterService.CheckForUpdatesAsync(null, cancellationToken);
        if (result.IsFailure)
        {
            return BridgeResponse.Fail(request.Id, result.Error.Code, result.Error.Message);
        }

        var dto = new UpdateStatusDto(
            result.Value.IsUpdateAvailable,
            result.Value.CurrentVersion,
            result.Value.LatestVersion,
            result.Value.DownloadUrl,
            result.Value.Sha256,
            result.Value.SizeBytes,
            result.Value.ReleaseNotesUrl,
            result.Value.Title);

        var json = JsonSerializer.Serialize(dto, DesktopBridgeJsonContext.Default.UpdateStatusDto);
        return BridgeResponse.Ok(request.Id, json);
    }

    /// <summary>
    /// Performs the full update sequence of check, download and launch installer, stopping at the
    /// first failing step and returning that step's error.
    /// </summary>
    private async Task<BridgeResponse> HandleApplyUpdateAsync(BridgeRequest request, CancellationToken cancellationToken)
    {
        if (_autoUpdaterService is null)
        {
            return BridgeResponse.Fail(request.Id, "Updater.NotConfigured", "AutoUpdaterService is not configured.");
        }

        // The payload's contents are discarded; the call only makes the action fail with
        // MissingPayload or MalformedPayload when the payload is absent or invalid.
        DeserializePayload(request, DesktopBridgeJsonContext.Default.ApplyUpdatePayload);

        // The download URL and hash come from this fresh check, not from the request, so the
        // payload cannot choose what gets downloaded.
        var checkResult = await _autoUpdaterService.CheckForUpdatesAsync(null, cancellationToken);
        if (checkResult.IsFailure)
        {
            return BridgeResponse.Fail(request.Id, checkResult.Error.Code, checkResult.Error.Message);
        }

        if (!checkResult.Value.IsUpdateAvailable)
        {
            return BridgeResponse.Fail(request.Id, "Updater.NoUpdateAvailable", "No update is currently available.");
        }

        // The Sha256 from the check is passed with the URL so the updater can verify the
        // downloaded file against it.
        var downloadResult = await _autoUpdaterService.DownloadUpdateAsync(checkResult.Value.DownloadUrl, checkResult.Value.Sha256, null, cancellationToken);

        if (downloadResult.IsFailure)
        {
            return BridgeResponse.Fail(request.Id, downloadResult.Error.Code, downloadResult.Error.Message);
        }

        // On success the updater is asked to start the installer and trigger application exit, so
        // the "true" response may be the last one sent.
        var launchResult = _autoUpdaterService.LaunchInstallerAndTriggerExit(downloadResult.Value);
        if (launchResult.IsFailure)
        {
            return BridgeResponse.Fail(request.Id, launchResult.Error.Code, launchResult.Error.Message);
        }

        return BridgeResponse.Ok(request.Id, "true");
    }

    /// <summary>
    /// Shared payload reader for every handler that needs input. Blank text and a JSON null both
    /// raise MissingPayloadException, while malformed JSON raises JsonException from the
    /// serializer; DispatchAsync maps each to its own error code, so handlers can use the result
    /// without null checks.
    /// </summary>
    private static T DeserializePayload<T>(BridgeRequest request, JsonTypeInfo<T> jsonTypeInfo)
    {
        if (string.IsNullOrWhiteSpace(request.PayloadJson))
        {
            throw new MissingPayloadException("Action '" + request.Action + "' requires a non-empty payload.");
        }

        var result = JsonSerializer.Deserialize(request.PayloadJson, jsonTypeInfo);
        if (result is null)
        {
            throw new MissingPayloadException("Action '" + request.Action + "' payload could not be parsed.");
        }

        return result;
    }

    /// <summary>
    /// Returns the current license status DTO; the use case returns the status directly, not a
    /// Result, so there is no failure branch here.
    /// </summary>
    private async Task<BridgeResponse> HandleGetLicenseStatusAsync(BridgeRequest request, CancellationToken cancellationToken)
    {
        if (_getLicenseStatusUseCase is null)
            return BridgeResponse.Fail(request.Id, "Licensing.NotConfigured", "GetLicenseStatusUseCase is not configured.");

        var status = await _getLicenseStatusUseCase.ExecuteAsync(cancellationToken);
        var json = JsonSerializer.Serialize(status, DesktopBridgeJsonContext.Default.LicenseStatusDto);
        return BridgeResponse.Ok(request.Id, json);
    }

    /// <summary>
    /// Activates a license from the text in the payload and returns the resulting status.
    /// </summary>
    private async Task<BridgeResponse> HandleActivateLicenseAsync(BridgeRequest request, CancellationToken cancellationToken)
    {
        if (_activateLicenseUseCase is null)
            return BridgeResponse.Fail(request.Id, "Licensing.NotConfigured", "ActivateLicenseUseCase is not configured.");

        var payload = DeserializePayload(request, DesktopBridgeJsonContext.Default.ActivateLicensePayload);
        var result = await _activateLicenseUseCase.ExecuteAsync(payload.LicenseText, cancellationToken);

        if (result.IsFailure)
            return BridgeResponse.Fail(request.Id, result.Error.Code, result.Error.Message);

        var json = JsonSerializer.Serialize(result.Value, DesktopBridgeJsonContext.Default.LicenseStatusDto);
        return BridgeResponse.Ok(request.Id, json);
    }

    /// <summary>
    /// Removes the license, then returns a fresh status when the status use case is available, and
    /// the literal true otherwise.
    /// </summary>
    private async Task<BridgeResponse> HandleRemoveLicenseAsync(BridgeRequest request, CancellationToken cancellationToken)
    {
        if (_removeLicenseUseCase is null)
            return BridgeResponse.Fail(request.Id, "Licensing.NotConfigured", "RemoveLicenseUseCase is not configured.");

        var result = await _removeLicenseUseCase.ExecuteAsync(cancellationToken);
        if (result.IsFailure)
            return BridgeResponse.Fail(request.Id, result.Error.Code, result.Error.Message);

        if (_getLicenseStatusUseCase is not null)
        {
            var status = await _getLicenseStatusUseCase.ExecuteAsync(cancellationToken);
            var json = JsonSerializer.Serialize(status, DesktopBridgeJsonContext.Default.LicenseStatusDto);
            return BridgeResponse.Ok(request.Id, json);
        }

        return BridgeResponse.Ok(request.Id, "true");
    }

    /// <summary>
    /// Lists all tags in the catalog; these tag handlers report a missing use case as
    /// Desktop.NotConfigured instead of a feature-specific code.
    /// </summary>
    private async Task<BridgeResponse> HandleGetTagCatalogAsync(BridgeRequest request, CancellationToken cancellationToken)
    {
        if (_getTagCatalogUseCase is null)
            return BridgeResponse.Fail(request.Id, "Desktop.NotConfigured", "Tag catalog use case not configured.");

        var result = await _getTagCatalogUseCase.ExecuteAsync(cancellationToken);
        if (result.IsFailure)
            return BridgeResponse.Fail(request.Id, result.Error.Code, result.Error.Message);

        var json = JsonSerializer.Serialize(result.Value, DesktopBridgeJsonContext.Default.IReadOnlyListTagCatalogItemDto);
        return BridgeResponse.Ok(request.Id, json);
    }

    /// <summary>
    /// Creates a tag or updates an existing one by name and color, and returns the stored catalog
    /// item.
    /// </summary>
    private async Task<BridgeResponse> HandleUpsertTagAsync(BridgeRequest request, CancellationToken cancellationToken)
    {
        if (_upsertTagUseCase is null)
            return BridgeResponse.Fail(request.Id, "Desktop.NotConfigured", "Upsert tag use case not configured.");

        var payload = DeserializePayload(request, DesktopBridgeJsonContext.Default.UpsertTagPayload);
        var command = new UpsertTagCommand(payload.Name, payload.Color);
        var result = await _upsertTagUseCase.ExecuteAsync(command, cancellationToken);

        if (result.IsFailure)
            return BridgeResponse.Fail(request.Id, result.Error.Code, result.Error.Message);

        var json = JsonSerializer.Serialize(result.Value, DesktopBridgeJsonContext.Default.TagCatalogItemDto);
        return BridgeResponse.Ok(request.Id, json);
    }

    /// <summary>
    /// Renames a tag from OldName to NewName; any conflict rules live in the rename use case.
    /// </summary>
    private async Task<BridgeResponse> HandleRenameTagAsync(BridgeRequest request, CancellationToken cancellationToken)
    {
        if (_renameTagUseCase is null)
            return BridgeResponse.Fail(request.Id, "Desktop.NotConfigured", "Rename tag use case not configured.");

        var payload = DeserializePayload(request, DesktopBridgeJsonContext.Default.RenameTagPayload);
        var command = new RenameTagCommand(payload.OldName, payload.NewName);
        var result = await _renameTagUseCase.ExecuteAsync(command, cancellationToken);

        if (result.IsFailure)
            return BridgeResponse.Fail(request.Id, result.Error.Code, result.Error.Message);

        return BridgeResponse.Ok(request.Id, "true");
    }

    /// <summary>
    /// Changes the color of the tag with the given name and returns the literal true on success.
    /// </summary>
    private async Task<BridgeResponse> HandleUpdateTagColorAsync(BridgeRequest request, CancellationToken cancellationToken)
    {
        if (_updateTagColorUseCase is null)
            return BridgeResponse.Fail(request.Id, "Desktop.NotConfigured", "Update tag color use case not configured.");

        var payload = DeserializePayload(request, DesktopBridgeJsonContext.Default.UpdateTagColorPayload);
        var command = new UpdateTagColorCommand(payload.Name, payload.Color);
        var result = await _updateTagColorUseCase.ExecuteAsync(command, cancellationToken);

        if (result.IsFailure)
            return BridgeResponse.Fail(request.Id, result.Error.Code, result.Error.Message);

        return BridgeResponse.Ok(request.Id, "true");
    }

    /// <summary>
    /// Deletes the named tag from the catalog through the use case and returns the literal true on
    /// success.
    /// </summary>
    private async Task<BridgeResponse> HandleDeleteTagAsync(BridgeRequest request, CancellationToken cancellationToken)
    {
        if (_deleteTagUseCase is null)
            return BridgeResponse.Fail(request.Id, "Desktop.NotConfigured", "Delete tag use case not configured.");

        var payload = DeserializePayload(request, DesktopBridgeJsonContext.Default.DeleteTagPayload);
        var command = new DeleteTagCommand(payload.Name);
        var result = await _deleteTagUseCase.ExecuteAsync(command, cancellationToken);

        if (result.IsFailure)
            return BridgeResponse.Fail(request.Id, result.Error.Code, result.Error.Message);

        return BridgeResponse.Ok(request.Id, "true");
    }

    /// <summary>
    /// Private marker type thrown only by DeserializePayload, so DispatchAsync can tell a missing
    /// payload from other errors and report Desktop.MissingPayload.
    /// </summary>
    private sealed class MissingPayloadException : Exception
    {
        public MissingPayloadException(string message) : base(message)
        {
        }
    }
}
