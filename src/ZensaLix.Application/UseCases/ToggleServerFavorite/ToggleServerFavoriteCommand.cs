/*
 * Carries the identifier of the server whose favorite flag is toggled.
 */
namespace ZensaLix.Application.UseCases.ToggleServerFavorite;

public sealed record ToggleServerFavoriteCommand(Guid ServerId);
