/*
 * Direction of a money movement: deposit or withdrawal, each with a Display label.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums;

public enum TransactionType
{
    [Display(Name="Deposito")]
    Deposit,
    [Display(Name="Prelievo")]
    Withdraw
}
