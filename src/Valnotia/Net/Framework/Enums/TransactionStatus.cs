/*
 * Transaction states, pending, processing, completed, cancelled or error, each labelled; Pending,
 * being 0, is the default.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums;

public enum TransactionStatus
{
    [Display(Name="In attesa")]
    Pending,
    [Display(Name="In elaborazione")]
    Processing, 
    [Display(Name="Completato")]
    Completed, 
    [Display(Name="Annullato")]
    Cancelled,
    [Display(Name="Errore")]
    Error,
}
