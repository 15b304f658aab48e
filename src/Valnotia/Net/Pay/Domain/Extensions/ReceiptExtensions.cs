/*
 * Turns raw receipt text into printable rows. It splits on newlines, drops blank lines and cuts
 * long lines into 24-character pieces. A null receipt yields an empty list, not null.
 */
namespace Valnotia.Net.Pay.Domain.Extensions;

public static class ReceiptExtensions
{
    public static List<string> GetReceiptRows(this string? receipt)
    {
        if (receipt == null)
            return new List<string>();

        // RemoveEmptyEntries only drops zero-length pieces. Whitespace-only lines are removed by
        // the check below.
        var lines = receipt.Split(
            new[] { Environment.NewLine, "\n" }, 
            StringSplitOptions.RemoveEmptyEntries).ToList();

        var result = new List<string>();

        foreach (var line in lines)
        {
            if (!string.IsNullOrWhiteSpace(line))
            {
                if (line.Length > 24)
                {
                    // A 50-character line becomes rows of 24, 24 and 2 characters. The last piece
                    // is shortened by Math.Min so Substring never runs past the end.
                    for (int i = 0; i < line.Length; i += 24)
                    {
                        result.Add(line.Substring(i, Math.Min(24, line.Length - i)));
                    }
                }
                else
                {
                    result.Add(line);
                }
            }
           
        }

        return result;
    }
}
