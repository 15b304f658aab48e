/*
 * Payment methods with explicit values starting at 1, each carrying uppercase Italian text in the
 * ComponentModel Description attribute rather than a Display name.
 */
using System.ComponentModel;

namespace Valnotia.Net.Framework.Enums
{

	public enum PaymentType
	{
		/// <summary>
		/// No member has value 0, so default(PaymentType) matches none of them.
		/// </summary>
		[Description("CONTANTI")]
		Cash = 1,
		[Description("ASSEGNO")]
		Cheque = 2,
		[Description("ELETTRONICO")]
		Card = 3,
		[Description("BONIFICO")]
		WireTransfer = 4,
		[Description("TICKET")]
		SingleTicket = 5,
		[Description("TICKET MULTIPLO")]
		MultipleTickets = 6,
		[Description("NON RISCOSSO")]
		NotCollected = 7,
		[Description("NON RISCOSSO BENI")]
		NotCollectedGoods = 8,
		[Description("NON RISCOSSO SERVIZI")]
		NotCollectedServices = 9,
		[Description("NON RISCOSSO SEGUE FATTURA")]
		NotCollectedInvoice = 10,
		[Description("NON RISCOSSO SSN")]
		NotCollectedSNN = 12,
		[Description("SCONTO A PAGARE")]
		PayDiscount = 13,
		[Description("SCONTO A PAGARE")]
		PayDiscountVoucherMultiUse = 14

	}

}
