/*
 * Insolvency stage of an organization, explicitly numbered from 0 to 5 and without display labels.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums
{
    public enum OrganizationInsolvencyState
    {
        NoBlock = 0,
        InsolventWithBlock = 1,
        ProposedForLegal = 2,
        TransmittedToLegal = 3,
        CreditTransferred = 4,
        InsolventWithoutBlock = 5,
    }
}
