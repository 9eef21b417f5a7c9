/*
 * Four immutable command records carrying tag names, with an optional color on upsert.
 */
namespace ZensaLix.Application.UseCases.Tags;

public sealed record UpsertTagCommand(string Name, string? Color = null);
public sealed record RenameTagCommand(string OldName, string NewName);
public sealed record UpdateTagColorCommand(string Name, string Color);
public sealed record DeleteTagCommand(string Name);
