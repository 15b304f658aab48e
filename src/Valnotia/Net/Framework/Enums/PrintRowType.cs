/*
 * Lists the kinds of row a print layout can hold, each labelled for display through its Display
 * attribute.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums;

/// <summary>
/// Values count from zero in declaration order, so Divider is 0 and the default, and
/// SecondaryDescription is 18; inserting a member shifts every later value.
/// </summary>
public enum PrintRowType
{   
    [Display(Name="Divisore")]
    Divider,
    [Display(Name="Tavolo")]
    Table,
    [Display(Name="Sala")]
    Room,
    [Display(Name="Portata")]
    Course,
    [Display(Name="Operatore")]
    Operator,
    [Display(Name="Linea primaria")]
    LinePrimary,
    [Display(Name="Linea secondaria")]
    LineSecondary,
    [Display(Name="Vuoto")]
    Empty,
    [Display(Name="Coperti")]
    Seats,
    [Display(Name="Orario")]
    Time,
    [Display(Name="Pezzi")]
    Pieces,
    [Display(Name="Totale")]
    Total,
    [Display(Name="Variante")]
    Variation,
    [Display(Name="Nota")]
    Note,
    [Display(Name="Uscita")]
    Flow,
    [Display(Name="Numero")]
    Number,
    [Display(Name="Numero biglietto")]
    TicketNumber,
    [Display(Name="ID cercapersone")]
    PagerId,
    [Display(Name="Descrizione secondaria")]
    SecondaryDescription,
}
