/*
 * Runs a Serilog logger with ShortSourceContextEnricher into an in-memory sink and checks the
 * rewritten SourceContext.
 */
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Valnotia.CleanCore.Infrastructure.Logging;
using Xunit;

namespace Valnotia.Net.Pay.Tests.Libraries;

public class ShortSourceContextEnricherTests
{
    private sealed class Sink : List<LogEvent>, ILogEventSink
    {
        public void Emit(LogEvent logEvent) => Add(logEvent);
    }

    [Fact]
    public void Source_context_keeps_the_text_after_its_last_dot()
    {
        var sink = new Sink();
        // Disposing the logger before the asserts ends it, so both events are in the sink when
        // they are read.
        using (var logger = new LoggerConfiguration().Enrich.With<ShortSourceContextEnricher>().WriteTo.Sink(sink).CreateLogger())
        {
            logger.ForContext(Constants.SourceContextPropertyName, "Valnotia.Net.Pay.Worker.ZHost").Information("a");
            logger.ForContext(Constants.SourceContextPropertyName, "Trailing.").Information("b");
        }

        // The l format writes the string value without quotes.
        Assert.Equal("ZHost", sink[0].Properties["SourceContext"].ToString("l", null));
        // When nothing follows the last dot, the value is kept whole.
        Assert.Equal("Trailing.", sink[1].Properties["SourceContext"].ToString("l", null));
    }
}
