/*
 * A receipt text line with a display type, which defaults to Normal.
 */
namespace Valnotia.Net.Pay.Domain.Responses;

public class ExtraLine
{
    public string Line { get; set; }
    public ExtraLineType Type { get; set; }

    public ExtraLine(string line, ExtraLineType type = ExtraLineType.Normal)
    {
        this.Line = line;
        this.Type = type;
    }
}
