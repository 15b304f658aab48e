/*
 * VAT treatment: ordinary VAT or a special regime under a two-letter member name, each with a
 * Display label giving its wording; VAT, being 0, is the default.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums;

public enum VatType
{
    [Display(Name="IVA")]
    VAT, 
    [Display(Name="Esclusa")]
    EE,
    [Display(Name="Non soggetta")]
    NS,
    [Display(Name="Non imponibile")]
    NI,
    [Display(Name="Esente")]
    ES,
    [Display(Name="Regime del margine")]
    RM,
    [Display(Name="Inversione contabile")]
    AL,
    [Display(Name="Assolta in altro Stato")]
    AS,
    [Display(Name="Ventilazione IVA")]
    VI
}
