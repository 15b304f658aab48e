/*
 * Kinds of event recorded by the till, from application start and operator login through bill
 * changes, prints and reports to application stop, each with an Italian label.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums
{
    public enum EventType
    {
        [Display(Name = "Tecnico")]
        Technical,
        [Display(Name = "Generico")]
        Generic,
        [Display(Name = "Applicazione avviata")]
        ApplicationStart,
        [Display(Name = "Login operatore")]
        OperatorAccess,
        [Display(Name = "Logout operatore")]
        OperatorExit,
        /// <summary>
        /// Bill events run from opening (5) through item, item discount and subtotal discount
        /// changes to closing (15), with values counted implicitly from Technical at 0.
        /// </summary>
        [Display(Name = "Apertura conto")]
        BillOpening,
        [Display(Name = "Aggiunta item")]
        BillItemAdd,
        [Display(Name = "Rimozione item")]
        BillItemRemove,
        [Display(Name = "Modifica item")]
        BillItemChange,
        [Display(Name = "Aggiunta sconto item")]
        BillItemDiscountAdd,
        [Display(Name = "Modifica sconto item")]
        BillItemDiscountChange,
        [Display(Name = "Rimozione sconto item")]
        BillItemDiscountRemove,
        [Display(Name = "Aggiunta sconto subtotale")]
        BillDiscountAdd,
        [Display(Name = "Modifica sconto subtotale")]
        BillDiscountChange,
        [Display(Name = "Rimozione sconto subtotale")]
        BillDiscountRemove,
        [Display(Name = "Chiusura conto")]
        BillClose,
        [Display(Name = "Stampa ordine")]
        PrintOrder,
        [Display(Name = "Stampa conto")]
        PrintFromBill,
        [Display(Name = "Z Report")]
        ZReport,
        [Display(Name = "X Report")]
        XReport,
        /// <summary>
        /// ApplicationStop takes value 20; inserting any member above it would renumber it and
        /// every later value.
        /// </summary>
        [Display(Name = "Chiusura applicazione")]
        ApplicationStop,
    }
}
