/*
 * Lists the rules for queries that filter Pos. These are the types in Pos' inheritance chain a
 * query may reach, the properties allowed on each, and the methods it may call. The rules are
 * built once in a static field, and every GetRules call returns that same instance.
 */
using System.Linq.Expressions;
using System.Reflection;
using Valnotia.CleanCore.Domain.Attributes;
using Valnotia.CleanCore.Domain.Common;
using Valnotia.CleanCore.Domain.Entities;
using Valnotia.CleanCore.Domain.Providers;
using Valnotia.Net.Devices.Domain.Entities;
namespace Valnotia.Net.Pay.Domain.Entities.Validation;
public class PosValidationRulesProvider : IValidationRulesProvider
{
    public Type TargetType => typeof(Pos);
    
    
    
    /// <summary>
    /// Type, property and method lists hold for Pos queries. Only IsDefault is allowed on Pos
    /// itself, plus Name, Ip and DeviceType on the device base, Id, and the created, modified and
    /// deleted timestamps. BaseEntity and Entity are allowed types with no properties listed.
    /// </summary>
    private static readonly ValidationRules _rules = new ValidationRules
    {
        MaxDepth = 3,
        AllowedTypes =
        {
            typeof(Pos),
            typeof(Device<Pos>),
            typeof(BaseEntity<string, Pos>),
            typeof(BaseEntity),
            typeof(AuditableEntity),
            typeof(Entity)
        },
        AllowedProperties = new Dictionary<Type, HashSet<string>>
        {
            [typeof(Pos)] = new() { nameof(Pos.IsDefault) },
            [typeof(Device<Pos>)] = new() { nameof(Device<Pos>.Name), nameof(Device<Pos>.Ip), nameof(Device<Pos>.DeviceType) },
            [typeof(BaseEntity<string, Pos>)] = new() { nameof(BaseEntity<string, Pos>.Id) },
            [typeof(BaseEntity)] = new(),
            [typeof(AuditableEntity)] = new() { nameof(AuditableEntity.CreatedAt), nameof(AuditableEntity.LastModifiedAt), nameof(AuditableEntity.DeletedAt) },
            [typeof(Entity)] = new()
        },
        AllowedMethods = new HashSet<MethodInfo>
        {
            GetMethod<string>(nameof(string.Contains), [typeof(string)]),
            GetMethod<string>(nameof(string.StartsWith), [typeof(string)]),
            GetMethod<string>(nameof(string.EndsWith), [typeof(string)]),
            GetMethod(typeof(Enumerable), nameof(Enumerable.Any), 1),
            GetMethod(typeof(Enumerable), nameof(Enumerable.Count), 1)
        }
    };
    
    /// <summary>
    /// Looks up an exact overload by parameter types, so only the single-string overloads of
    /// Contains, StartsWith and EndsWith are allowed.
    /// </summary>
    private static MethodInfo GetMethod<T>(string name, Type[] types) => 
        typeof(T).GetMethod(name, types)!;

    /// <summary>
    /// Picks the first method from GetMethods with this name and one generic argument. Every
    /// overload of Any and Count has one, so only one overload of each ends up in the set.
    /// </summary>
    private static MethodInfo GetMethod(Type type, string name, int genericParams) => 
        type.GetMethods().FirstOrDefault(m => m.Name == name && m.GetGenericArguments().Length == genericParams)!;
    
    /// <summary>
    /// Shared instance: changing the returned rules changes them for all callers.
    /// </summary>
    public ValidationRules GetRules() => _rules;
}
