/*
 * Extensions for the ErrorOr result type: a conditional continuation that runs a step unless a
 * predicate says to skip it, and fixed human-readable labels for each ErrorType in six languages.
 * LocalizedErrorType picks the language from the culture and dispatches to one per-language
 * switch, with English for every other language. The labels are literal strings, so a new language
 * needs its own switch method and a branch in the dispatcher.
 */
using ErrorOr;
using System;
using System.Globalization;

namespace Valnotia.Net.Framework.Extensions;

public static class ErrorOrExtensions
{
	/// <summary>
	/// Errors pass through and or is never called; when skipIf is true the value is returned
	/// unchanged; otherwise or decides and may turn the value into errors. With skipIf = x =&gt; x
	/// &gt; 0, value 5 returns 5 and value -1 returns or(-1).
	/// </summary>
	public static ErrorOr<TValue> SkipIfOr<TValue>(this ErrorOr<TValue> errorOr,
		Func<TValue, bool> skipIf,
		Func<TValue, ErrorOr<TValue>> or)
	{
		if(errorOr.IsError)
			return errorOr.Errors;

		if(skipIf(errorOr.Value))
			return errorOr.Value;

		return or(errorOr.Value);
	}

	/// <summary>
	/// Only the neutral language code is compared, so it-IT and it-CH both give Italian; the
	/// invariant culture's code is iv, which falls through to English.
	/// </summary>
	public static string LocalizedErrorType(this Error error, CultureInfo currentCulture)
	{
		if(currentCulture.TwoLetterISOLanguageName.Equals("es", StringComparison.OrdinalIgnoreCase))
			return error.SpanishLocalizedErrorType();
		if(currentCulture.TwoLetterISOLanguageName.Equals("de", StringComparison.OrdinalIgnoreCase))
			return error.GermanLocalizedErrorType();
		if(currentCulture.TwoLetterISOLanguageName.Equals("fr", StringComparison.OrdinalIgnoreCase))
			return error.FrenchLocalizedErrorType();
		if(currentCulture.TwoLetterISOLanguageName.Equals("zh", StringComparison.OrdinalIgnoreCase))
			return error.ChineseLocalizedErrorType();
		if(currentCulture.TwoLetterISOLanguageName.Equals("it", StringComparison.OrdinalIgnoreCase))
			return error.ItalianLocalizedErrorType();

		return error.EnglishLocalizedErrorType();
	}

	/// <summary>
	/// Chinese labels; each ErrorType maps to one fixed string, and neither the error's code nor
	/// its description is used.
	/// </summary>
	public static string ChineseLocalizedErrorType(this Error error)
	{
		string chineseError;
		// The default branch covers any ErrorType value not listed, including numeric types from
		// custom errors.
		switch(error.Type)
		{
		case ErrorType.Validation:
			chineseError = "验证错误";
			break;
		case ErrorType.NotFound:
			chineseError = "未找到";
			break;
		case ErrorType.Conflict:
			chineseError = "冲突";
			break;
		case ErrorType.Failure:
			chineseError = "失败";
			break;
		case ErrorType.Unexpected:
			chineseError = "意外错误";
			break;
		case ErrorType.Unauthorized:
			chineseError = "未授权";
			break;
		case ErrorType.Forbidden:
			chineseError = "禁止";
			break;
		default:
			chineseError = "通用错误";
			break;
		}
		return chineseError;
	}

	/// <summary>
	/// German labels; every path assigns a string, so the method never returns null.
	/// </summary>
	public static string GermanLocalizedErrorType(this Error error)
	{
		string germanError;
		switch(error.Type)
		{
		case ErrorType.Validation:
			germanError = "Validierungsfehler";
			break;
		case ErrorType.NotFound:
			germanError = "Nicht gefunden";
			break;
		case ErrorType.Conflict:
			germanError = "Konflikt";
			break;
		case ErrorType.Failure:
			germanError = "Fehler";
			break;
		case ErrorType.Unexpected:
			germanError = "Unerwarteter Fehler";
			break;
		case ErrorType.Unauthorized:
			germanError = "Nicht autorisiert";
			break;
		case ErrorType.Forbidden:
			germanError = "Verboten";
			break;
		default:
			germanError = "Allgemeiner Fehler";
			break;
		}
		return germanError;
	}

	/// <summary>
	/// Spanish labels, with the same case set as the other languages, so a new ErrorType needs a
	/// case in every method.
	/// </summary>
	public static string SpanishLocalizedErrorType(this Error error)
	{
		string spanishError;
		switch(error.Type)
		{
		case ErrorType.Validation:
			spanishError = "Error de validación";
			break;
		case ErrorType.NotFound:
			spanishError = "No encontrado";
			break;
		case ErrorType.Conflict:
			spanishError = "Conflicto";
			break;
		case ErrorType.Failure:
			spanishError = "Fallo";
			break;
		case ErrorType.Unexpected:
			spanishError = "Error inesperado";
			break;
		case ErrorType.Unauthorized:
			spanishError = "No autorizado";
			break;
		case ErrorType.Forbidden:
			spanishError = "Prohibido";
			break;
		default:
			spanishError = "Error genérico";
			break;
		}
		return spanishError;
	}

	/// <summary>
	/// French labels; Failure and the default both read as a form of Erreur, told apart only by the
	/// adjective.
	/// </summary>
	public static string FrenchLocalizedErrorType(this Error error)
	{
		string frenchError;
		switch(error.Type)
		{
		case ErrorType.Validation:
			frenchError = "Erreur de validation";
			break;
		case ErrorType.NotFound:
			frenchError = "Non trouvé";
			break;
		case ErrorType.Conflict:
			frenchError = "Conflit";
			break;
		case ErrorType.Failure:
			frenchError = "Erreur";
			break;
		case ErrorType.Unexpected:
			frenchError = "Erreur inattendue";
			break;
		case ErrorType.Unauthorized:
			frenchError = "Non autorisé";
			break;
		case ErrorType.Forbidden:
			frenchError = "Interdit";
			break;
		default:
			frenchError = "Erreur générique";
			break;
		}
		return frenchError;
	}

	/// <summary>
	/// Italian labels, chosen by LocalizedErrorType for any culture whose language is it.
	/// </summary>
	public static string ItalianLocalizedErrorType(this Error error)
	{
		string italianError;
		switch(error.Type)
		{
		case ErrorType.Validation:
			italianError = "Errore di validazione";
			break;
		case ErrorType.NotFound:
			italianError = "Non trovato";
			break;
		case ErrorType.Conflict:
			italianError = "Conflitto";
			break;
		case ErrorType.Failure:
			italianError = "Errore";
			break;
		case ErrorType.Unexpected:
			italianError = "Errore inaspettato";
			break;
		case ErrorType.Unauthorized:
			italianError = "Non autorizzato";
			break;
		case ErrorType.Forbidden:
			italianError = "Vietato";
			break;
		default:
			italianError = "Errore generico";
			break;
		}
		return italianError;
	}

	/// <summary>
	/// English labels, also the fallback for every culture that LocalizedErrorType does not match.
	/// </summary>
	public static string EnglishLocalizedErrorType(this Error error)
	{
		string englishError;
		switch(error.Type)
		{
		case ErrorType.Validation:
			englishError = "Validation Error";
			break;
		case ErrorType.NotFound:
			englishError = "Not Found";
			break;
		case ErrorType.Conflict:
			englishError = "Conflict";
			break;
		case ErrorType.Failure:
			englishError = "Failure";
			break;
		case ErrorType.Unexpected:
			englishError = "Unexpected Error";
			break;
		case ErrorType.Unauthorized:
			englishError = "Unauthorized";
			break;
		case ErrorType.Forbidden:
			englishError = "Forbidden";
			break;
		default:
			englishError = "Generic Error";
			break;
		}
		return englishError;
	}

}
