/*
 * Converts between stored Transaction records and TransactionDto transfer objects. Building fills
 * gaps in the dto with defaults and rebuilds the nested request through its constructor.
 * Projecting copies every field back, including the audit fields and VoucherDetails, which
 * building never reads. A transaction can therefore round-trip through a dto and back, but its
 * audit data and voucher details survive only the outgoing direction.
 */
using Valnotia.Net.Pay.Application.Dtos;
using Valnotia.Net.Pay.Domain.Entities;
using Valnotia.CleanCore.Application.Dtos;
using ProjectR;
using ProjectR.Attributes;

namespace Valnotia.Net.Pay.Application.Mappers;

[GeneratorExclude]
public class TransactionMapper : Mapper<Transaction, TransactionDto>
{
    /// <summary>
    /// The result has an Id even when the dto had none. Nullable flags and counters on the dto
    /// collapse to their type defaults.
    /// </summary>
    public override Transaction BuildGenerated(TransactionDto dto)
    {
        // A missing Id gets a fresh Ulid string, so the new record always has a key. A null
        // Request stays null. Otherwise all fifteen request fields go to the TransactionRequest
        // constructor, in the same order TransactionRequestDtoMapper uses. A null Success becomes
        // false and a null OnlineProgressive becomes 0. Null ExtraLines become an empty list.
        // CreatedAt, DeletedAt and the other audit fields are not set here.
        var entity = new Transaction
        {
            Id = dto.Id ?? Ulid.NewUlid().ToString(),
            Request = dto.Request == null ? null : new Valnotia.Net.Pay.Domain.Entities.TransactionRequest(@type: dto.Request.Type, posId: dto.Request.PosId, paymentType: dto.Request.PaymentType, value: dto.Request.Value, terminalId: dto.Request.TerminalId, cashierId: dto.Request.CashierId, additionalData: dto.Request.AdditionalData, channelType: dto.Request.ChannelType, fidelityCode: dto.Request.FidelityCode, extended: dto.Request.Extended, additionalDataGt: dto.Request.AdditionalDataGT, idPreAuth: dto.Request.IdPreAuth, preAuthPaymentType: dto.Request.PreAuthPaymentType, discountableValue: dto.Request.DiscountableValue, useTip: dto.Request.UseTip),
            Success = dto.Success ?? default,
            IdAcquirer = dto.IdAcquirer,
            Stan = dto.Stan,
            OnlineProgressive = dto.OnlineProgressive ?? default,
            Pan = dto.Pan,
            HostAuthCode = dto.HostAuthCode,
            Date = dto.Date,
            Error = dto.Error,
            ActionCode = dto.ActionCode,
            IsCurrencyChange = dto.IsCurrencyChange,
            ConversionRate = dto.ConversionRate,
            CurrencyCode = dto.CurrencyCode,
            OutcomeDescription = dto.OutcomeDescription,
            DetailVoucher = dto.DetailVoucher,
            ProviderCode = dto.ProviderCode,
            ProviderName = dto.ProviderName,
            AdditionalInfo = dto.AdditionalInfo,
            Receipt = dto.Receipt,
            TerminalId = dto.TerminalId,
            Amount = dto.Amount,
            IdPreAuth = dto.IdPreAuth,
            ExtraLines = dto.ExtraLines ?? new(),
            DiscountedValue = dto.DiscountedValue,
            Tip = dto.Tip,
            ZTUid = dto.ZTUid,
        };
        return entity;
    }

    public override TransactionDto ProjectGenerated(Transaction source)
    {
        // The request is projected inline rather than through TransactionRequestDtoMapper, so a
        // new request field must be added in both places. ExtraLines is copied as the record holds
        // it, with no empty-list fallback.
        return new TransactionDto
        {
            Id = source.Id,
            CreatedAt = source.CreatedAt,
            CreatedBy = source.CreatedBy,
            DeletedAt = source.DeletedAt,
            DeletedBy = source.DeletedBy,
            LastModifiedAt = source.LastModifiedAt,
            LastModifiedBy = source.LastModifiedBy,
            ZTUid = source.ZTUid,
            Request = source.Request == null ? null : new TransactionRequestDto
            {
                Type = source.Request.Type,
                PosId = source.Request.PosId,
                Value = source.Request.Value,
                TerminalId = source.Request.TerminalId,
                CashierId = source.Request.CashierId,
                PaymentType = source.Request.PaymentType,
                AdditionalData = source.Request.AdditionalData,
                ChannelType = source.Request.ChannelType,
                FidelityCode = source.Request.FidelityCode,
                Extended = source.Request.Extended,
                AdditionalDataGT = source.Request.AdditionalDataGT,
                IdPreAuth = source.Request.IdPreAuth,
                PreAuthPaymentType = source.Request.PreAuthPaymentType,
                DiscountableValue = source.Request.DiscountableValue,
                UseTip = source.Request.UseTip,
            },
            Success = source.Success,
            IdAcquirer = source.IdAcquirer,
            Stan = source.Stan,
            OnlineProgressive = source.OnlineProgressive,
            Pan = source.Pan,
            HostAuthCode = source.HostAuthCode,
            Date = source.Date,
            Error = source.Error,
            ActionCode = source.ActionCode,
            IsCurrencyChange = source.IsCurrencyChange,
            ConversionRate = source.ConversionRate,
            CurrencyCode = source.CurrencyCode,
            OutcomeDescription = source.OutcomeDescription,
            DetailVoucher = source.DetailVoucher,
            VoucherDetails = source.VoucherDetails,
            ProviderCode = source.ProviderCode,
            ProviderName = source.ProviderName,
            AdditionalInfo = source.AdditionalInfo,
            Receipt = source.Receipt,
            TerminalId = source.TerminalId,
            Amount = source.Amount,
            IdPreAuth = source.IdPreAuth,
            ExtraLines = source.ExtraLines,
            DiscountedValue = source.DiscountedValue,
            Tip = source.Tip,
        };
    }
}
