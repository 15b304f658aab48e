/*
 * Declares the fixed set of dimensions by which sales facts can be grouped and filtered. Each one
 * is a shared static DomainEntityReferenceType that pairs a machine name with a display label. The
 * fields are created once, when the class is first used, so every caller receives the same
 * instances. GetAllDefinitions returns them as one ordered sequence for code that must walk the
 * whole set.
 */
using Valnotia.CleanCore.Domain.ValueObjects;

namespace Valnotia.Net.Framework.Domain.Definitions;

/// <summary>
/// Contains precise definitions and constant values for all applicable statistical dimensions.
/// Ensures absolute consistency between Back-end (OLAP) and Front-end (GUI) components.
/// </summary>
public static class StatisticDimensionDefinitions
{
    /// <summary>
    /// In every definition the name matches the field name exactly, and the description is a spaced
    /// label. Keep both in step: the name is the identifier other layers can match on, and the
    /// description is what FactDimension.ToString shows.
    /// </summary>
    public static readonly DomainEntityReferenceType BookKeepingDate = new(name: "BookKeepingDate", description: "BookKeeping Date");
    public static readonly DomainEntityReferenceType DataStatus = new(name: "DataStatus", description: "Data Status");

    // 🔷 Sales records
    public static readonly DomainEntityReferenceType SalesRecord = new(name: "SalesRecord", description: "Sales Record ID");
    /// <summary>
    /// Shop through TimeSlot belong to the sales record group begun by SalesRecord above, and
    /// GetAllDefinitions yields them in this same order right after it.
    /// </summary>
    public static readonly DomainEntityReferenceType Shop = new(name: "Shop", description: "Shop");
    public static readonly DomainEntityReferenceType Till = new(name: "Till", description: "Till");
    public static readonly DomainEntityReferenceType Operator = new(name: "Operator", description: "Operator");
    public static readonly DomainEntityReferenceType Manager = new(name: "Manager", description: "Manager");
    public static readonly DomainEntityReferenceType DocumentType = new(name: "DocumentType", description: "Document Type");
    public static readonly DomainEntityReferenceType DocumentReason = new(name: "DocumentReason", description: "Document Reason");
    public static readonly DomainEntityReferenceType Table = new(name: "Table", description: "Table");
    public static readonly DomainEntityReferenceType Guest = new(name: "Guest", description: "Guest");
    public static readonly DomainEntityReferenceType GuestCity = new(name: "GuestCity", description: "Guest City");
    public static readonly DomainEntityReferenceType GuestCountry = new(name: "GuestCountry", description: "Guest Country");
    public static readonly DomainEntityReferenceType FidelityCode = new(name: "FidelityCode", description: "Fidelity Code");
    public static readonly DomainEntityReferenceType DeliveryProvider = new(name: "DeliveryProvider", description: "Delivery Provider");
    public static readonly DomainEntityReferenceType Agreement = new(name: "Agreement", description: "Agreement");
    public static readonly DomainEntityReferenceType TimeSlot = new(name: "TimeSlot", description: "Time Slot");

    // 🔷 Sales items
    public static readonly DomainEntityReferenceType Product = new(name: "Product", description: "Product");
    public static readonly DomainEntityReferenceType MacroGroup = new(name: "MacroGroup", description: "Macro Group");
    public static readonly DomainEntityReferenceType Group = new(name: "Group", description: "Group");
    public static readonly DomainEntityReferenceType Department = new(name: "Department", description: "Department");
    public static readonly DomainEntityReferenceType ItemType = new(name: "ItemType", description: "Item Type");
    public static readonly DomainEntityReferenceType Menu = new(name: "Menu", description: "Menu");
    public static readonly DomainEntityReferenceType PriceList = new(name: "PriceList", description: "Price List");
    public static readonly DomainEntityReferenceType SourceItem = new(name: "SourceItem", description: "Source Item");
    public static readonly DomainEntityReferenceType VariationType = new(name: "VariationType", description: "Variation Type");
    public static readonly DomainEntityReferenceType Promotion = new(name: "Promotion", description: "Promotion");

    // 📌 Sales payments
    public static readonly DomainEntityReferenceType PaymentMethod = new(name: "PaymentMethod", description: "Payment Method");
    public static readonly DomainEntityReferenceType PaymentMethodDetail = new(name: "PaymentMethodDetail", description: "Payment Method Detail");

    // 📌 Sales fiscal / tax

    public static readonly DomainEntityReferenceType VatRate = new(name: "VatRate", description: "VAT Rate");
    public static readonly DomainEntityReferenceType VatNatura = new(name: "VatNatura", description: "VAT Natura Code");

    /// <summary>
    /// Yields the definitions lazily in declaration order, from BookKeepingDate to VatNatura, 31
    /// items in all, each exactly once. The list is written out by hand rather than discovered, so
    /// a new static field declared above is not part of this sequence until a matching yield is
    /// added here. Where that yield goes also sets the new item's position for any caller that
    /// relies on this order.
    /// </summary>
    public static IEnumerable<DomainEntityReferenceType> GetAllDefinitions()
    {
        // Enumeration restarts on every call, but each pass returns the same static instances, so
        // an item compares equal by reference to its matching field.
        yield return BookKeepingDate;
        yield return DataStatus; 
        yield return SalesRecord;
        yield return Shop;
        yield return Till;
        yield return Operator;
        yield return Manager;
        yield return DocumentType;
        yield return DocumentReason;
        yield return Table;
        yield return Guest;
        yield return GuestCity;
        yield return GuestCountry;
        yield return FidelityCode;
        yield return DeliveryProvider;
        yield return Agreement;
        yield return TimeSlot;
        yield return Product;
        yield return MacroGroup;
        yield return Group;
        yield return Department;
        yield return ItemType;
        yield return Menu;
        yield return PriceList;
        yield return SourceItem;
        yield return VariationType;
        yield return Promotion;
        yield return PaymentMethod;
        yield return PaymentMethodDetail;
        yield return VatRate;
        yield return VatNatura;
    }
}
