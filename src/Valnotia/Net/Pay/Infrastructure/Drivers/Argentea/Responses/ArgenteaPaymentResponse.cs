/*
 * Defines the terminal-specific payment result and two related shapes, and gives each property a
 * snake_case JSON name through System.Text.Json attributes so those keys are used when the types
 * are serialized or deserialized. These are further members of ArgenteaPaymentResponse. The
 * loyalty-card decoder fills DiscountedValue, HostAuthCode, OutcomeDescription, Pan and the fields
 * declared in ArgenteaPaymentResponse.IPaymentResponse.cs, and leaves the others here null on
 * that path.
 */
using System.Text.Json.Serialization;
using Valnotia.Net.Pay.Domain.Responses;

namespace Valnotia.Net.Pay.Infrastructure.Drivers.Argentea.Responses;

public partial class ArgenteaPaymentResponse
{
    /// <summary>
    /// Filled from part 7 of the loyalty-card extra data; a non-numeric part gives 0, not null.
    /// </summary>
    [JsonPropertyName("discounted_value")]
    public int? DiscountedValue { get; set; }

    [JsonPropertyName("operation_number")]
    public string? OperationNumber { get; set; }

    [JsonPropertyName("payment_transaction_id")]
    public string? PaymentTransactionId { get; set; }

    /// <summary>
    /// Part 10 of the loyalty-card extra data, kept as text.
    /// </summary>
    [JsonPropertyName("host_auth_code")]
    public string? HostAuthCode { get; set; }

    /// <summary>
    /// The 36-character outcome text at body offset 12, trimmed; the handler upper-cases it and
    /// compares it with the card read error text to decide whether to retry.
    /// </summary>
    [JsonPropertyName("outcome_description")]
    public string? OutcomeDescription { get; set; }

    [JsonPropertyName("acquirer_id")]
    public string? AcquirerId { get; set; }

    [JsonPropertyName("acquisition_mode")]
    public string? AcquisitionMode { get; set; }

    [JsonPropertyName("sap_contract_code")]
    public string? SapContractCode { get; set; }

    [JsonPropertyName("transaction_operation")]
    public string? TransactionOperation { get; set; }

    [JsonPropertyName("location_id")]
    public string? LocationId { get; set; }

    [JsonPropertyName("acquirer_acceptance_id")]
    public string? AcquirerAcceptanceId { get; set; }

    [JsonPropertyName("pos_id")]
    public string? PosId { get; set; }

    [JsonPropertyName("acquirer_processing_mode")]
    public string? AcquirerProcessingMode { get; set; }

    [JsonPropertyName("card_transaction_id")]
    public string? CardTransactionId { get; set; }

    /// <summary>
    /// Part 9 of the loyalty-card extra data, stored as the terminal sends it.
    /// </summary>
    [JsonPropertyName("pan")]
    public string? Pan { get; set; }

    [JsonPropertyName("card_circuit_code")]
    public string? CardCircuitCode { get; set; }

    [JsonPropertyName("configuration_card_id")]
    public string? ConfigurationCardId { get; set; }

    [JsonPropertyName("card_id")]
    public string? CardId { get; set; }

    [JsonPropertyName("card_circuit_id")]
    public string? CardCircuitId { get; set; }

    [JsonPropertyName("expiry_date")]
    public string? ExpiryDate { get; set; }

    [JsonPropertyName("payment_mean_type")]
    public string? PaymentMeanType { get; set; }

    [JsonPropertyName("cashier_id")]
    public string? CashierId { get; set; }

    [JsonPropertyName("transaction_emv_data")]
    public string? TransactionEmvData { get; set; }

    [JsonPropertyName("keyboard_operation_code")]
    public string? KeyboardOperationCode { get; set; }
    [JsonPropertyName("encryption_data")]
    public string? EncryptionData { get; set; }
    /// <summary>
    /// A list of strings rather than the Variables class declared below; the two share only the
    /// name.
    /// </summary>
    [JsonPropertyName("variables")]
    public List<string>? Variables { get; set; }

    [JsonPropertyName("over_total_value")]
    public int? OverTotalValue { get; set; }

    [JsonPropertyName("pin_pad_id")]
    public string? PinPadId { get; set; }

    [JsonPropertyName("tip")]
    public int? Tip { get; set; }

    [JsonPropertyName("email")]
    public string? Email { get; set; }

    [JsonPropertyName("target_payment_media")]
    public string? TargetPaymentMedia { get; set; }

    [JsonPropertyName("credit_card_data")]
    public string? CreditCardData { get; set; }

    [JsonPropertyName("tsn")]
    public string? Tsn { get; set; }
}



/// <summary>
/// A separate type with one property mapped to client_info_json; the Variables property above does
/// not use it.
/// </summary>
public class Variables
{
    [JsonPropertyName("client_info_json")]
    public string? ClientInfoJson { get; set; }
}

/// <summary>
/// Repeats a subset of the card fields of ArgenteaPaymentResponse under the same JSON names, so a
/// JSON object with these keys maps onto the matching properties of either type.
/// </summary>
public class PaymentMediaTransactionResult
{
    [JsonPropertyName("location_id")]
    public string? LocationId { get; set; }

    [JsonPropertyName("acquirer_acceptance_id")]
    public string? AcquirerAcceptanceId { get; set; }

    [JsonPropertyName("pos_id")]
    public string? PosId { get; set; }

    [JsonPropertyName("acquirer_processing_mode")]
    public string? AcquirerProcessingMode { get; set; }

    [JsonPropertyName("card_transaction_id")]
    public string? CardTransactionId { get; set; }

    [JsonPropertyName("pan")]
    public string? Pan { get; set; }

    [JsonPropertyName("card_circuit_code")]
    public string? CardCircuitCode { get; set; }

    [JsonPropertyName("configuration_card_id")]
    public string? ConfigurationCardId { get; set; }

    [JsonPropertyName("card_id")]
    public string? CardId { get; set; }

    [JsonPropertyName("card_circuit_id")]
    public string? CardCircuitId { get; set; }

    /// <summary>
    /// Held as a string, so the expiry date is kept in whatever format arrives, without checking.
    /// </summary>
    [JsonPropertyName("expiry_date")]
    public string? ExpiryDate { get; set; }

    [JsonPropertyName("payment_mean_type")]
    public string? PaymentMeanType { get; set; }

    [JsonPropertyName("cashier_id")]
    public string? CashierId { get; set; }

    [JsonPropertyName("transaction_emv_data")]
    public string? TransactionEmvData { get; set; }

    [JsonPropertyName("keyboard_operation_code")]
    public string? KeyboardOperationCode { get; set; }
}
