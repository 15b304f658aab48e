/*
 * Card-terminal payment kinds with no Display labels; Auto, being 0, is the default.
 */
using System.ComponentModel.DataAnnotations;
namespace Valnotia.Net.Pay.Drivers.Base.Enums;

public enum PosPaymentType
{
    Auto,
    Debit,
    Credit,
    Other,
    Alternative,
    Ticket,
    ConadCard
};
