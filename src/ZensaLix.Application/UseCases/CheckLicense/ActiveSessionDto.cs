/*
 * Carries one checked-out license session from a parsed snapshot into the client response.
 */
namespace ZensaLix.Application.UseCases.CheckLicense;

public sealed record ActiveSessionDto(
    string Username,
    string Workstation,
    string Display,
    DateTimeOffset CheckedOutAt,
    int TokenCount,
    string Handle,
    bool IsBorrowed,
    TimeSpan? BorrowDuration);
