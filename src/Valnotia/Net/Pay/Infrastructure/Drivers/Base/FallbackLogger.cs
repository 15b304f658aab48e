/*
 * Console logging for when the consumer supplies no logger. FallbackLoggerFactory keeps one shared
 * console logger. Each typed logger it hands out wraps that instance and prefixes messages with
 * its category name before delegating, so each entry ends as one Console.WriteLine with a
 * timestamp and level.
 */
using System;
using Microsoft.Extensions.Logging;

namespace Valnotia.Net.Pay.Infrastructure.Drivers.Base
{
    /// <summary>
    /// Implementazione minimale di <see cref="ILogger"/> per fallback scenario, quando il consumer non fornisce un logger configurato
    /// . Logga su Console con timestamp e livello.
    /// </summary>
    internal class FallbackLogger : ILogger
    {
        /// <summary>
        /// Writes local time with milliseconds, the level in brackets and the message, with the
        /// exception text on following lines. It does not check IsEnabled, so a direct call writes
        /// even a None entry.
        /// </summary>
        public void Log<TState>(
            LogLevel logLevel,
            EventId eventId,
            TState state,
            Exception exception,
            Func<TState, Exception, string> formatter)
        {
            if (formatter == null) return;

            var message = formatter(state, exception);
            var output = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{logLevel}] {message}";
            if (exception != null)
                output += $"{Environment.NewLine}{exception}";

            Console.WriteLine(output);
        }

        public bool IsEnabled(LogLevel logLevel)
        {
            return logLevel != LogLevel.None;
        }

        public IDisposable BeginScope<TState>(TState state)
        {
            // Non supportato nel fallback
            return null;
        }
    }

    internal class FallbackLogger<T> : ILogger<T>
    {
        private readonly ILogger _logger;
        private readonly string _categoryName;

        public FallbackLogger()
        {
            // The wrapped logger is the factory's shared console logger, not a new FallbackLogger.
            _logger = FallbackLoggerFactory.GetLogger(); // logger base
            // FullName can be null, for example for a generic type parameter, so the short name is
            // used then.
            _categoryName = typeof(T).FullName ?? typeof(T).Name;
        }

        public IDisposable BeginScope<TState>(TState state)
        {
            // Delegato al logger base
            return _logger.BeginScope(state);
        }

        public bool IsEnabled(LogLevel logLevel)
        {
            // Delegato al logger base
            return _logger.IsEnabled(logLevel);
        }

        public void Log<TState>(
            LogLevel logLevel,
            EventId eventId,
            TState state,
            Exception exception,
            Func<TState, Exception, string> formatter)
        {
            // Skips disabled levels, so LogLevel.None entries never reach the console through this
            // wrapper.
            if (formatter == null || !IsEnabled(logLevel))
                return;

            // The text is formatted once with the prefix, as in "[Namespace.TypeName] text", and
            // the lambda below returns it, so the base logger prints the prefixed text.
            var message = $"[{_categoryName}] {formatter(state, exception)}";

            // Delegato al logger base rispettando il rispetto dei parametri.
            _logger.Log(logLevel, eventId, state, exception, (s, e) => message);
        }
    }

    public static class FallbackLoggerFactory
    {
        /// <summary>
        /// Created once as a static readonly field and shared by every logger the factory returns.
        /// </summary>
        private static readonly ILogger _baseLoggerInstance = new FallbackConsoleLogger();

        private static ILogger GetBaseLogger() => _baseLoggerInstance;

        public static ILogger GetLogger() => GetBaseLogger();

        /// <summary>
        /// Each call allocates a new wrapper, and all of them write through the same base instance.
        /// </summary>
        public static ILogger<T> GetLogger<T>() => new FallbackLogger<T>();

        // Logger base su Console
        private class FallbackConsoleLogger : ILogger
        {
            public IDisposable BeginScope<TState>(TState state) => null;

            public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None;

            public void Log<TState>(
                LogLevel logLevel,
                EventId eventId,
                TState state,
                Exception exception,
                Func<TState, Exception, string> formatter)
            {
                if (formatter == null) return;

                var message = formatter(state, exception);
                var output = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{logLevel}] {message}";
                if (exception != null)
                    output += $"{Environment.NewLine}{exception}";

                Console.WriteLine(output);
            }
        }
    }
}
