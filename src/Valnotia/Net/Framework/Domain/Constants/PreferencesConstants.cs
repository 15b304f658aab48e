/*
 * Collects the keys under which session, terminal, printer and token values are kept in stored
 * preferences, so every reader and writer addresses an entry with the same string.
 */
namespace Valnotia.Net.Framework.Domain.Constants;

public class PreferencesConstants
{
    /// <summary>
    /// As const fields, these strings are copied into each consuming assembly at compile time, so a
    /// changed value takes effect only where callers are rebuilt.
    /// </summary>
    public const string TenantIdKey = "TenantId";
    public const string TenantNameKey = "TenantName";
    public const string UserSubKey = "UserSub";
    public const string UserIdKey = "UserId";
    public const string UserNameKey = "UserName";
    public const string UserEmailKey = "UserEmail";
    public const string UserRolesKey = "UserRoles";
    public const string StoreIdKey = "StoreId";
    public const string StoreNameKey = "StoreName";
    public const string OperatorIdKey = "OperatorId";
    public const string OperatorNameKey = "OperatorName";
    public const string OperatorAvatarKey = "OperatorAvatar";
    public const string OperatorRoleKey = "OperatorRole";
    public const string FiscalPrinterSerialNumberKey = "FiscalPrinterSerialNumber";
    public const string LicenseKeyKey = "LicenseKey";
    public const string AccessTokenKey = "AccessToken";
    public const string RefreshTokenKey = "RefreshToken";
    public const string ExpiresAtKey = "ExpiresAt";
    public const string TerminalIdKey = "TerminalId";
    public const string TerminalNameKey = "TerminalName";
    public const string TerminalTypeKey = "TerminalType";
    /// <summary>
    /// Several stored strings differ from their constant names: PointOfSaleTypeKey stores under
    /// "PointOfSale", DayKey under "TurnDate" and DefaultFiscalPrinterIdKey under
    /// "DefaultFiscalePrinterId". The string is what is persisted, so changing it leaves values
    /// already saved under the old key unreachable; always refer to the constant.
    /// </summary>
    public const string PointOfSaleTypeKey = "PointOfSale";
    public const string HandHeldTypeKey = "HandHeldType";
    public const string TurnIdKey = "TurnId";
    public const string DayKey = "TurnDate";
    public const string RemoteSyncFrequencyKey = "RemoteSyncFrequency";
    public const string TerminalWorkingModeKey = "TerminalWorkingMode";
    public const string ReservationIdKey = "ReservationId";
    public const string BillIdKey = "BillId";
    public const string DefaultDocumentPrinterIdKey = "DefaultDocumentPrinterId";
    public const string DefaultFiscalPrinterIdKey = "DefaultFiscalePrinterId";
    public const string DefaultPrebillPrinterIdKey = "DefaultPrebillPrinterId";
    public const string ElectronicInvoicesPathKey = "ElectronicInvoicesPath";
}
