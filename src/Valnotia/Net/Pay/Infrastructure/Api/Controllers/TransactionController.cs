/*
 * Serves transactions under api/transaction: generic CRUD from the base, plus actions to start a
 * transaction and to fetch Z reports, totals and a receipt reprint for a till. Each custom action
 * calls one repository method that returns ErrorOr. It shapes a success into a response type,
 * passes every error through the translator, and hands the result to ErrorOrOkResponse. The
 * optional terminalId query stays null when omitted and is forwarded unchanged.
 */
using ErrorOr;
using Valnotia.CleanCore.Errors;
using Valnotia.CleanCore.Server.Lite.Attributes;
using Valnotia.CleanCore.Server.Lite.Models;
using Valnotia.Net.Framework.Services.Http.Controllers;
using Valnotia.Net.Pay.Application.Dtos;
using Valnotia.Net.Pay.Domain.Entities;
using Valnotia.Net.Pay.Domain.Repositories;
using Valnotia.Net.Pay.Domain.Responses;

using IMapperResolver = ProjectR.Services.IMapperResolver;

namespace Valnotia.Net.Pay.Infrastructure.Api.Controllers;

[Route("api/transaction")]
public class TransactionController : BaseRepositoryController<
    string,
    Transaction,
    TransactionDto,
    ITransactionRepository> {
    public TransactionController(
        ITransactionRepository repository, 
        IMapperResolver mapperResolver,
        IErrorTranslator errorTranslator) : base(repository, mapperResolver, errorTranslator) { }

    [HttpPost("start")]
    public async Task<ActionResult<TransactionDto>> AddTransaction([FromBody] TransactionRequestDto dto) {
        // Two mappers run in opposite directions: the incoming request DTO is built into a domain
        // TransactionRequest, and the started Transaction is projected back to TransactionDto.
        var mapper = _mapperResolver.GetMapper<TransactionRequest, TransactionRequestDto>();
        var transactionMapper = _mapperResolver.GetMapper<Transaction, TransactionDto>();
        var data = mapper.Build(dto);
        var result = await _repository.StartTransaction(data);

        // Then runs only on success and Else only on errors, so a failed start never reaches the
        // projection.
        return ErrorOrOkResponse(result
            .Then(transactionMapper.Project)
            .Else(errors => errors.Select(e => _errorTranslator.TranslateError(e)).ToList()));
    }

    [HttpGet("zreport/{posId}")]
    public async Task<ActionResult<IEnumerable<ClosureResponseDto>>> ZReport(
        [FromRoute] string posId,
        [FromQuery] string? terminalId = null) {

        var result = await _repository.ZReport(posId, terminalId);

        return ErrorOrOkResponse(result
            .Then(e => e.Select(ClosureResponseDto.From))
            .Else(errors => errors.Select(e => _errorTranslator.TranslateError(e)).ToList()));
    }

    [HttpGet("totals/{posid}")]
    public async Task<ActionResult<IEnumerable<TotalsResponseDto>>> Totals([FromRoute] string posid, [FromQuery] string? terminalId = null) {
        var result = await _repository.Totals(posid, terminalId);

        return ErrorOrOkResponse(result
            .Then(e => e.Select(TotalsResponseDto.From))
            .Else(errors => errors.Select(e => _errorTranslator.TranslateError(e)).ToList()));
    }

    [HttpGet("reprint/{posId}")]
    public async Task<ActionResult<IReceiptResponse>> ReprintReceipt([FromRoute] string posId, [FromQuery] string? terminalId = null) {
        var result = await _repository.ReprintReceipt(posId, terminalId);

        return ErrorOrOkResponse(result
            .Then(e => e)
            .Else(errors => errors.Select(e => _errorTranslator.TranslateError(e)).ToList()));
    }

    /// <summary>
    /// Translates each error in order and returns them as a new list.
    /// </summary>
    private List<Error> TranslateErrors(List<Error> errors) {
        return errors.Select(e => _errorTranslator.TranslateError(e)).ToList();
    }
}
