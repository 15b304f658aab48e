/*
 * Carries an ErrorOr Error as a settable data object and converts it both ways. The Error
 * constructor and implicit operator copy code, description, type, numeric type and metadata. The
 * reverse operator rebuilds a custom Error from the numeric type, code, description and metadata,
 * so Type is not passed back.
 */
using System.Collections.Generic;
using System.Linq;
using ErrorOr;

public class ErrorDto
{
    public ErrorDto() { }

    public ErrorDto(Error error)
    {
        Code = error.Code;
        Description = error.Description;
        Type = error.Type;
        NumericType = error.NumericType;
        MetaData = error.Metadata;
    }

    public ErrorDto(string code, string description, ErrorType type, int numericType, Dictionary<string, object> metaData)
    {
        Code = code;
        Description = description;
        Type = type;
        NumericType = numericType;
        MetaData = metaData;
    }

    public string Code { get; set; }
    public string Description { get; set; }
    public ErrorType Type { get; set; }
    public int NumericType { get; set; }
    public Dictionary<string, object> MetaData { get; set; }

    public static IEnumerable<ErrorDto> FromErrorOr<T>(ErrorOr<T> errorOr)
    {
        // Each error is converted by the implicit operator below, and because Select is deferred
        // the conversion runs only when the sequence is enumerated.
        return errorOr.Errors.Select(e => (ErrorDto)e);
    }

    public static implicit operator ErrorDto(Error error)
    {
        return new ErrorDto(error);
    }

    public static implicit operator Error(ErrorDto errorDto)
    {
        return Error.Custom(errorDto.NumericType, errorDto.Code, errorDto.Description, errorDto.MetaData);
    }
}
