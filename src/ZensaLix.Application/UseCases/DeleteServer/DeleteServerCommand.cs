using System;

namespace ZensaLix.Application.UseCases.DeleteServer;

/// <summary>
/// Command for deleting a license server.
/// </summary>
/// <param name="ServerId">The unique identifier of the license server to delete.</param>
public sealed record DeleteServerCommand(Guid ServerId);
