/*
 * Classifies a product as ingredient, good, service, bundle, assembled item, menu, fractioned
 * item, tobacco, cover or meal, each with a Display label.
 */
using System.ComponentModel.DataAnnotations;

namespace Valnotia.Net.Framework.Enums;

/// <summary>
/// Ingredient, being 0, is the default value.
/// </summary>
public enum ProductType
{
    [Display(Name="Ingrediente")]
    Ingredient,
    [Display(Name="Bene")]
    Good,
    [Display(Name="Servizio")]
    Service,
    [Display(Name="Pacchetto")]
    Bundle,
    [Display(Name="Assemblato")]
    Assembled,
    [Display(Name="Menu")]
    Menu,
    [Display(Name="Frazionato")]
    Fractioned,
    [Display(Name="Tabacco")]
    Tobacco,
    [Display(Name="Coperto")]
    Cover,
    [Display(Name="Pasto")]
    Meal
}
