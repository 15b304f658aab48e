/*
 * Kinds of sales promotion, such as N x M offers, free items, vouchers on sale, birthday and
 * loyalty-point discounts and point collection, each with a Display label; Custom is 0.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums;

public enum SalesCampaignType
{
    [Display(Name="Personalizzata")]
    Custom,
    [Display(Name="Nuova Registrazione")]
    NewRegistration,
    [Display(Name="N x M")]
    NxM,
    [Display(Name="Buono su vendita")]
    TicketOnSale,
    [Display(Name="Prendi X su Y acquistati")]
    GetXOnYBuyed,
    [Display(Name="X gratis tra Z")]
    FreeXBetweenZ,
    [Display(Name="Sconto su punti fedeltà")]
    DiscountOnFidelityPoints,
    [Display(Name="Sconto compleanno")]
    BirtdayDiscount,
    [Display(Name="Raccolta punti")]
    CollectPoints
}
