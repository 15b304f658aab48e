/*
 * Maps between TransactionRequest and TransactionRequestDto for ProjectR. It projects each field
 * into a new dto and builds a new request through its constructor. A null input gives a null
 * output in both directions.
 */
using System;
using Valnotia.Net.Pay.Application.Dtos;
using Valnotia.Net.Pay.Domain.Entities;
using Valnotia.Net.Pay.Drivers.Base.Enums;

namespace Valnotia.Net.Pay.Application.Dtos;

public class TransactionRequestDtoMapper : ProjectR.Mapper<Valnotia.Net.Pay.Domain.Entities.TransactionRequest, TransactionRequestDto>
{
    public override TransactionRequestDto? ProjectGenerated(Valnotia.Net.Pay.Domain.Entities.TransactionRequest source)
    {
        // Returns null instead of throwing, which matches how TransactionMapper treats a
        // transaction with no request.
        if (source == null) return null;
        return new TransactionRequestDto
        {
            TerminalId = source.TerminalId,
            CashierId = source.CashierId,
            PaymentType = source.PaymentType,
            Value = source.Value,
            AdditionalData = source.AdditionalData,
            ChannelType = source.ChannelType,
            FidelityCode = source.FidelityCode,
            Type = source.Type,
            PosId = source.PosId,
            Extended = source.Extended,
            AdditionalDataGT = source.AdditionalDataGT,
            IdPreAuth = source.IdPreAuth,
            PreAuthPaymentType = source.PreAuthPaymentType,
            DiscountableValue = source.DiscountableValue,
            UseTip = source.UseTip,
        };
    }

    public override Valnotia.Net.Pay.Domain.Entities.TransactionRequest? BuildGenerated(TransactionRequestDto source)
    {
        // A null dto yields no request rather than one built from empty values.
        if (source == null) return null;
        // Arguments are passed by name, so their order does not matter. Each of the fifteen dto
        // properties must still have a matching constructor parameter, or building fails to
        // compile.
        return new Valnotia.Net.Pay.Domain.Entities.TransactionRequest(
            @type: source.Type,
            posId: source.PosId,
            paymentType: source.PaymentType,
            value: source.Value,
            terminalId: source.TerminalId,
            cashierId: source.CashierId,
            additionalData: source.AdditionalData,
            channelType: source.ChannelType,
            fidelityCode: source.FidelityCode,
            extended: source.Extended,
            additionalDataGt: source.AdditionalDataGT,
            idPreAuth: source.IdPreAuth,
            preAuthPaymentType: source.PreAuthPaymentType,
            discountableValue: source.DiscountableValue,
            useTip: source.UseTip
        );
    }
}
