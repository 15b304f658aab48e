/*
 * Every action a widget button can perform: adding items, discounts and payments, document and
 * report commands, bill handling, search, order sending and keypad input, each with a Display
 * label.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums;

/// <summary>
/// Values are positional from zero, AddPlu being 0 and KeyboardClear 42; any numeric value kept
/// elsewhere maps to a different action if members are inserted or reordered.
/// </summary>
public enum WidgetActionType
{
    [Display(Name="Aggiungi PLU")]
    AddPlu,
    [Display(Name="Aggiungi Prodotto")]
    AddProduct,
    [Display(Name="Aggiungi Reparto")]
    AddCategory,
    [Display(Name="Sconto")]
    AddDiscount,
    [Display(Name="Maggiorazione")]
    AddSurcharge,
    /// <summary>
    /// The subtotal variants are labelled as applying to the whole total instead of a single item.
    /// </summary>
    [Display(Name="Sconto su Totale")]
    AddSubtotalDiscount,
    [Display(Name="Maggiorazione su Totale")]
    AddSubtotalSurcharge,
    [Display(Name="Pagamento")]
    AddPayment,
    [Display(Name="Cliente")]
    SetCustomer,
    [Display(Name="Annullo")]
    VoidDocument,
    [Display(Name="Reso")]
    ReturnDocument,
    [Display(Name="Apri cassetto")]
    OpenDrawer,
    [Display(Name="Avanti turno")]
    ForwardTurn,
    [Display(Name="Avanzamento carta")]
    PaperFeed,
    [Display(Name="Cancella conto")]
    CancelBill,
    /// <summary>
    /// XReport and ZReport are labelled as partial and fiscal closure.
    /// </summary>
    [Display(Name="Chiusura parziale")]
    XReport,
    [Display(Name="Chiusura fiscale")]
    ZReport,
    [Display(Name="Codice lotteria")]
    LotteryCode,
    [Display(Name="Preconto")]
    Prebill,
    [Display(Name="Dividi conto")]
    SplitBill,
    [Display(Name="Conto alla Romana")]
    SplitBillMenu,
    [Display(Name="Cancella prodotti a Zero")]
    DeleteItemsZeroValued,
    [Display(Name="Seleziona Listino")]
    SetPricelist,
    [Display(Name="Numero segnaposto")]
    SetPlaceholderNumber,
    [Display(Name="Cerca per Codice a barre")]
    SearchByBarcode,
    [Display(Name="Cerca Prodotto")]
    SearchProduct,
    [Display(Name="Richiama conto")]
    CallReservation,
    [Display(Name="Ristampa ultimo documento")]
    ReprintLastDocument,
    [Display(Name="Invia ordine")]
    SendOrder,
    [Display(Name="Ristampa ultimo ordine")]
    ReprintLastOrder,
    [Display(Name="Ritiro vincita")]
    WinningsWithdrawal,
    [Display(Name="Ricarica credito")]
    CreditRecharge,
    /// <summary>
    /// Members from EReceipt to SetReturnReceipt choose, by their labels, the kind of commercial
    /// document or invoice the sale produces.
    /// </summary>
    [Display(Name="Documento commerciale elettronico")]
    EReceipt,
    [Display(Name="Fattura elettronica")]
    Invoice,
    [Display(Name="Scontrino parlante")]
    TalkingReceipt,
    [Display(Name="Documento commerciale intestato")]
    NamedReceipt,
    [Display(Name="Documento commerciale")]
    Receipt,
    [Display(Name="Reso documento commerciale")]
    SetReturnReceipt,
    [Display(Name="Sposta su Tavolo")]
    MoveToTable,
    [Display(Name="Statistiche di Vendita")]
    OpenStats,
    /// <summary>
    /// The last three drive on-screen keypad input: append, backspace and clear.
    /// </summary>
    [Display(Name="Input tastierino")]
    KeyboardInput,
    [Display(Name="Backspace tastierino")]
    KeyboardBackspace,
    [Display(Name="Pulisci input tastierino")]
    KeyboardClear
}
