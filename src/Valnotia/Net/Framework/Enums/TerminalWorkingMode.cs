/*
 * How a terminal runs: standalone, client, client without RT or server, each with a Display label.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums;

public enum TerminalWorkingMode
{
  [Display(Name = "Standalone")]
  Standalone,
  [Display(Name = "Client")]
  Client,
  [Display(Name = "Client senza RT")]
  ClientNoRt,
  [Display(Name = "Server")]
  Server,
}
