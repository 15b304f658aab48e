/*
 * Stores and starts Transaction entities through the bridge service's api/transaction endpoints.
 * Entities and requests are converted to their DTOs before sending, and each returned DTO is built
 * back into a domain object. Errors from the inherited Http helpers pass through Then unchanged.
 */
using ErrorOr;

using Microsoft.Extensions.Configuration;

using ProjectR.Services;

using Valnotia.Net.Framework.Domain.Repositories;
using Valnotia.Net.Pay.Application.Dtos;
using Valnotia.Net.Pay.Domain.Entities;
using Valnotia.Net.Pay.Domain.Repositories;
using Valnotia.Net.Pay.Domain.Responses;

namespace Valnotia.Net.Pay.Infrastructure.Data.Http.Repositories;

/// <summary>
/// Sends Transaction reads, writes, starts and per-terminal report requests to the bridge service
/// over HTTP, with the base address set once in the constructor from configuration. Each call
/// fetches its mapper from the resolver when it runs, projects the outgoing entity or request into
/// a DTO, and on success builds the reply back into a Transaction. Report and receipt replies skip
/// the mapper and come back as their DTOs cast to response interfaces. TerminalQuery adds the
/// optional terminal filter to those three routes.
/// </summary>
public class TransactionApiRepository :
    BaseApiRepository, ITransactionRepository
{
    private readonly IMapperResolver _mapperResolver;

    public TransactionApiRepository(
        IConfiguration configuration,
        IMapperResolver mapperResolver)
    {
        _mapperResolver = mapperResolver;

        // Without the ZPayBridgeServiceBaseUrl setting, requests go to the local default address.
        BaseUrl = configuration.GetValue<string>("ZPayBridgeServiceBaseUrl") ?? "http://localhost:23100";
    }

    public event IRepository<string, Transaction>.EntityAddedHandler? OnEntityAdded;
    public event IRepository<string, Transaction>.EntityUpdatedHandler? OnEntityUpdated;
    public event IRepository<string, Transaction>.EntityDeletedHandler? OnEntityDeleted;

    public async Task<ErrorOr<Transaction>> Add(Transaction entity)
    {
        var mapper = _mapperResolver.GetMapper<Transaction, TransactionDto>();

        return await HttpPost<TransactionDto>($"api/transaction", mapper.Project(entity))
            .Then(x => mapper.Build(x));
    }

    public async Task<ErrorOr<string>> Delete(string id)
    {
        // Once the DELETE succeeds, the result is the id that was passed in, not anything read
        // from the reply.
        return await HttpDelete($"api/transaction/{id}")
            .Then(_ => id);
    }

    public async Task<IEnumerable<Transaction>> FindAll()
    {
        var mapper = _mapperResolver.GetMapper<Transaction, TransactionDto>();

        var result = await HttpGet<IEnumerable<TransactionDto>>($"api/transaction");

        // As for the POS records, any error collapses into an empty sequence.
        return result.MatchFirst<IEnumerable<Transaction>>(
            dtos => dtos.Select(mapper.Build).ToList(),
            _ => Array.Empty<Transaction>());
    }

    public async Task<ErrorOr<Transaction>> FindById(string id)
    {
        var mapper = _mapperResolver.GetMapper<Transaction, TransactionDto>();

        return await HttpGet<TransactionDto>($"api/transaction/{id}")
            .Then(mapper.Build);
    }

    public async Task<ErrorOr<Transaction>> Update(Transaction entity)
    {
        var mapper = _mapperResolver.GetMapper<Transaction, TransactionDto>();

        // The route takes its id from the entity, so Update needs entity.Id set before the call.
        return await HttpPut<TransactionDto>($"api/transaction/{entity.Id}", mapper.Project(entity))
            .Then(x => mapper.Build(x));
    }

    public async Task<ErrorOr<Transaction>> StartTransaction(TransactionRequest request)
    {
        var requestMapper = _mapperResolver.GetMapper<TransactionRequest, TransactionRequestDto>();
        var mapper = _mapperResolver.GetMapper<Transaction, TransactionDto>();

        // The reply is built with the Transaction mapper, not the request mapper that produced the
        // outgoing DTO.
        return await HttpPost<TransactionDto, TransactionRequestDto>($"api/transaction/start", requestMapper.Project(request))
            .Then(x => mapper.Build(x));
    }

    public async Task<ErrorOr<IEnumerable<IClosureResponse>>> ZReport(string posId, string? terminalId = null)
    {
        // Cast is lazy, so a DTO that does not implement IClosureResponse throws
        // InvalidCastException only when the result is enumerated.
        return await HttpGet<List<ClosureResponseDto>>($"api/transaction/zreport/{posId}{TerminalQuery(terminalId)}")
            .Then(x => x.Cast<IClosureResponse>());
    }

    public async Task<ErrorOr<IEnumerable<ITotalsResponse>>> Totals(string posId, string? terminalId = null)
    {
        return await HttpGet<List<TotalsResponseDto>>($"api/transaction/totals/{posId}{TerminalQuery(terminalId)}")
            .Then(x => x.Cast<ITotalsResponse>());
    }

    public async Task<ErrorOr<IReceiptResponse>> ReprintReceipt(string posId, string? terminalId = null)
    {
        // A plain reference cast of the DTO, with no mapping step.
        return await HttpGet<ReceiptResponseDto>($"api/transaction/reprint/{posId}{TerminalQuery(terminalId)}")
            .Then(x => (IReceiptResponse)x);
    }

    /// <summary>
    /// For example, "T 1" gives "?terminalId=T%201". Null adds nothing, but an empty string still
    /// adds "?terminalId=".
    /// </summary>
    private static string TerminalQuery(string? terminalId)
        => terminalId is null ? "" : $"?terminalId={Uri.EscapeDataString(terminalId)}";
}
