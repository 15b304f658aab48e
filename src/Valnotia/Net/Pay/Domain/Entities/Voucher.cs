/*
 * Parses a voucher detail string into a total and a list of quantity and denomination pairs,
 * through an implicit conversion from string. Empty or non-matching input converts to null.
 */
namespace Valnotia.Net.Pay.Domain.Entities;

public class Voucher
{
    public int Quantity { get; set; }
    public int Denomination { get; set; }
}

public class VoucherDetails
{
    public int TotalVouchers { get; set; }
    public List<Voucher>? Vouchers { get; set; }
    
    /// <summary>
    /// The whole string must be digits for the total, then one or more groups of
    /// "|quantity|denomination". For example, "3|2|500|1|1000" matches.
    /// </summary>
    public static string VouchersPattern = @"^(?<TotalVouchers>[0-9]+){1}(?<Vouchers>(?<Voucher>\|(?<Quantity>[0-9]+)\|(?<Denomination>[0-9]+))+){1}$";
    public static implicit operator VoucherDetails(string? detailsVoucher)
    {
        // All spaces are removed before matching, so "3 | 2|500" parses the same as "3|2|500".
        detailsVoucher = detailsVoucher?.Trim().Replace(" ", string.Empty);
        if (string.IsNullOrEmpty(detailsVoucher))
        {
            return null;
        }
        
        var vouchers = new List<Voucher>();

        var match = System.Text.RegularExpressions.Regex.Match(detailsVoucher, VouchersPattern);

        if (!match.Success)
        {
            return null;
        }
        // Each repeated capture keeps its leading "|", so parts[0] is empty and the numbers are at
        // indexes 1 and 2. "3|2|500|1|1000" gives (2,500) and (1,1000) with TotalVouchers 3. The
        // total is not compared with the quantities. A digit run too large for int makes int.Parse
        // throw an OverflowException.
        foreach (System.Text.RegularExpressions.Capture capture in match.Groups["Voucher"].Captures)
        {
            string[] parts = capture.Value.Split('|');
            
            vouchers.Add(new Voucher
            {
                Quantity = int.Parse(parts[1]),
                Denomination = int.Parse(parts[2])
            });
        }

        var totalVouchersStr = match.Groups["TotalVouchers"].Value;

        return new VoucherDetails
        {
            TotalVouchers = int.Parse(totalVouchersStr),
            Vouchers = vouchers
        };
    }
}
