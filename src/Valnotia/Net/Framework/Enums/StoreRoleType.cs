/*
 * Store roles, administrator to guest, each with a Display label; ADMIN, being 0, is the default.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums;

public enum StoreRoleType
{
    [Display(Name="Amministratore")]
    ADMIN,
    [Display(Name="Tecnico")]
    TECHNICIAN,
    [Display(Name="Operatore")]
    OPERATOR,
    [Display(Name="Ospite")]
    GUEST
}
