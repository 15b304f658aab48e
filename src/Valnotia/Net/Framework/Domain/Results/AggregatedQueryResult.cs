/*
 * Holds the output of an aggregated query as a list of rows. Each row pairs grouping values with
 * numeric metrics, both looked up by name, plus an optional time bucket. Both constructors store
 * the given list and dictionaries by reference, so later changes to those objects show through.
 */
namespace Valnotia.Net.Framework.Domain.Results;

public class AggregatedQueryResult
{
    public List<AggregatedRow> Rows { get; private set; } = null!;

    public AggregatedQueryResult(List<AggregatedRow> rows)
    {
        Rows = rows;
    }
}

public class AggregatedRow
{
    public DateTimeOffset? TimeBucket { get; set; } = null!;
    public Dictionary<string, string> GroupByKeys { get; set; } = null!;
    public Dictionary<string, double> MetricValues { get; set; } = null!;

    public AggregatedRow(Dictionary<string, string> groupByKeys, Dictionary<string, double> metricValues, DateTimeOffset? timeBucket = null)
    {
        GroupByKeys = groupByKeys;
        MetricValues = metricValues;
        TimeBucket = timeBucket;
    }
}
