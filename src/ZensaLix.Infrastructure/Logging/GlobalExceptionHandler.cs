/*
 * Hooks two process-wide events so that unhandled AppDomain exceptions and unobserved task
 * exceptions are logged, and flushes the file provider after each one. Every call to Register adds
 * another pair of handlers.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace ZensaLix.Infrastructure.Logging;

public static class GlobalExceptionHandler
{
    public static void Register(RollingFileLoggerProvider loggerProvider, ILogger logger)
    {
        AppDomain.CurrentDomain.UnhandledException += (_, args) =>
        {
            // ExceptionObject is typed as object and need not be an Exception, so other values are
            // logged as a plain argument.
            if (args.ExceptionObject is Exception ex)
            {
                logger.LogCritical(ex, "Exceção não tratada fatal capturada em AppDomain.");
            }
            else
            {
                logger.LogCritical("Erro fatal desconhecido capturado em AppDomain: {ErrorObject}", args.ExceptionObject);
            }

            loggerProvider.Flush();
        };

        TaskScheduler.UnobservedTaskException += (_, args) =>
        {
            logger.LogError(args.Exception, "Exceção de background não observada capturada em TaskScheduler.");
            loggerProvider.Flush();
            // Marks the exception as observed, so the runtime does not escalate it further.
            args.SetObserved();
        };
    }
}
