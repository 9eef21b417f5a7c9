/*
 * Contract for asynchronous database setup that can be cancelled through its token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace ZensaLix.Infrastructure.Persistence;

public interface IDatabaseInitializer
{
    Task InitializeAsync(CancellationToken cancellationToken = default);
}
