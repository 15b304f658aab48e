/*
 * Shortens the Serilog SourceContext property on each event to the text after its last dot, so
 * MyApp.Services.OrderService becomes OrderService.
 */
using Serilog.Core;
using Serilog.Events;

namespace Valnotia.CleanCore.Infrastructure.Logging;

// https://github.com/serilog/serilog/issues/1327
public class ShortSourceContextEnricher : ILogEventEnricher
{
    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
        if (logEvent.Properties.TryGetValue("SourceContext", out var sourceContext))
        {
            // The l format renders a string value without quotes, so the dot search sees the raw
            // name.
            var strValue = sourceContext.ToString("l", null);
            if (strValue is not null)
            {
                int pos = strValue.LastIndexOf('.');
                // Names with no dot, or ending in one, are left unchanged.
                if (pos > -1 && pos < strValue.Length - 1)
                {
                    string shortValue = strValue.Substring(pos + 1);
                    var property = propertyFactory.CreateProperty("SourceContext", shortValue, false);
                    logEvent.RemovePropertyIfPresent("SourceContext");
                    logEvent.AddOrUpdateProperty(property);
                }
            }
        }
    }
}
