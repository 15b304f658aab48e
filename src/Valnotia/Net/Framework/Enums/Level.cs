/*
 * Severity levels whose increasing numbers let comparisons rank Trace below Fatal.
 */
using System.Text.Json.Serialization;

namespace Valnotia.Net.Framework.Enums
{
    public enum Level
    {
        Trace = 0, 
        Debug = 500,
        Info = 1000,
        Warning = 2000,
        Error = 3000,
        Fatal = 9999,
    }
}
