/*
 * Provides the domain building blocks: value objects compared by their equality components,
 * identifier types built on them, audited entities that queue domain events, and helpers for
 * reflection, expression predicates, errors and strings. An entity subclass inherits from
 * BaseEntity<TId, TEntity>, which inherits from BaseEntity and AuditableEntity. Created, Modified
 * and Deleted stamp the audit fields and queue an event. Update first checks RowVersion and uses
 * ReflectionExtensions.GetChangedValues to find conflicting properties. It then goes through
 * Mutate, which rejects deleted entities, applies the change and validates the result.
 * TabularKeyGenerator turns a description into a four-letter uppercase key from its consonants,
 * vowels and a character-sum checksum.
 */
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Serialization;
using ErrorOr;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Collections.Generic;
using System;

namespace Valnotia.CleanCore.Domain.ValueObjects
{
    /// <summary>
    /// Rappresenta un tipo di riferimento di entità nel dominio.
    /// <br/>Attraverso un nome ed una descrizione fungono da tipo e categoria.
    /// </summary>
    public class DomainEntityReferenceType : ValueObject
    {
        /// <summary>
        /// Nome univoco del tipo di entità
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Descrizione del tipo di entità
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Leaves Name and Description null; only code inside this class or reflection can call it.
        /// </summary>
        private DomainEntityReferenceType() { }

        /// <summary>
        /// Creazione di un tipo di riferimento di entità
        /// </summary>
        /// <param name="name">Nome dell'entità</param>
        /// <param name="description">Descrizione dell'entità</param>
        public DomainEntityReferenceType(string name, string description)
        {
            // Both values are stored as given; no null or blank check happens here.
            Name = name;
            Description = description;
        }

        /// <summary>
        /// Only Name takes part in equality and hashing, so two reference types with the same Name
        /// but different Description compare equal.
        /// </summary>
        protected override IEnumerable<object> GetEqualityComponents()
        {
            yield return Name;
        }

        /// <summary>
        /// String Representation of the DomainEntityReferenceType
        /// </summary>
        /// <returns>String representation of the DomainEntityReferenceType</returns>
        public override string ToString() => Description;
    }
}

namespace Valnotia.CleanCore.Domain.ValueObjects
{
    /// <summary>
    /// Rappresenta un identificativo univoco di tipo GUID
    /// </summary>
    public class GuidId : ValueObject
    {
        /// <summary>
        /// Identificativo univoco come tipo GUID
        /// </summary>
        public Guid Id { get; private set; }

        /// <summary>
        /// Creazione dell'identificativo
        /// </summary>
        /// <param name="Id">Identificativo generato</param>
        protected GuidId(Guid? Id = null)
        {
            // A null argument produces a fresh Guid, so two ids built without an explicit value
            // never compare equal.
            this.Id = Id ?? Guid.NewGuid();
        }

        protected override IEnumerable<object> GetEqualityComponents()
        {
            yield return Id;
        }
    }
}
namespace Valnotia.CleanCore.Domain.ValueObjects
{
    /// <summary>
    /// Rappresenta un identificativo che oltre ad associare il "Name" è di tipo GUID
    /// </summary>
    public class NameId : GuidId
    {
        /// <summary>
        /// Nome associato all'identificativo
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Creazione di un identificativo a partire da un nome associato (potenzialmente non unico)
        /// </summary>
        /// <param name="Name">Nome associato all'identificativo</param>
        /// <param name="Id">Identificativo generato</param>
        protected NameId(string Name, Guid? Id = null) : base(Id)
        {
            // Name may be null; the equality components then yield null, which the base hash maps
            // to 0.
            this.Name = Name;
        }

        protected override IEnumerable<object> GetEqualityComponents()
        {
            // Base components come first, so equality compares the Guid and then Name in that
            // order, and a matching Guid with a different Name is unequal.
            foreach (var item in base.GetEqualityComponents())
            {
                yield return item;
            }

            yield return Name;
        }
    }
}

namespace Valnotia.CleanCore.Domain.ValueObjects
{
    /// <summary>
    /// Rappresenta un identificativo che oltre il GUID presenta anche un numero ed un timestamp associato
    /// </summary>
    public class NumberDateTimeId : GuidId
    {
        /// <summary>
        /// Numero associato all'identificativo
        /// </summary>
        public int Number { get; private set; }

        /// <summary>
        /// DateTime associato all'identificativo
        /// </summary>
        public DateTime DateTime { get; private set; }

        /// <summary>
        /// Creazione di un identificativo a partire da un numero e una data
        /// </summary>
        /// <param name="Number">Numero associato all'identificativo</param>
        /// <param name="dt">DateTime associato all'identificativo</param>
        /// <param name="Id">Identificativo generato</param>
        protected NumberDateTimeId(int Number, DateTime? dt = null, Guid? Id = null) : base(Id)
        {
            this.Number = Number;
            // A missing date falls back to local time, not UTC, and the full DateTime including
            // ticks and Kind takes part in equality below.
            DateTime = dt ?? DateTime.Now;
        }

        protected override IEnumerable<object> GetEqualityComponents()
        {
            foreach (var item in base.GetEqualityComponents())
            {
                yield return item;
            }

            // Equality compares Guid, Number and DateTime in that order, so two ids sharing Guid
            // and Number but created at different instants differ.
            yield return Number;
            yield return DateTime;
        }

    }
}
namespace Valnotia.CleanCore.Domain.ValueObjects
{
    /// <summary>
    /// Rappresenta un identificativo univoco di tipo ULID
    /// </summary>
    public class UlidId<TId> : ValueObject, IEquatable<TId>, IComparable<TId>, IComparable where TId : UlidId<TId>, new()
    {
        /// <summary>
        /// Identificativo univoco come tipo Ulid
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// Creazione dell'identificativo
        /// </summary>
        /// <param name="value">Identificativo in formato stringa</param>
        protected UlidId(string value)
        {
            // Only emptiness and whitespace are rejected; the text is not parsed as a ULID.
            if (string.IsNullOrWhiteSpace(value))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(value));

            Id = value;
        }

        /// <summary>
        /// The public parameterless constructor satisfies the new() constraint, and both Create and
        /// FromString go through it, each starting with a freshly generated ULID string.
        /// </summary>
        public UlidId()
        {
            Id = Ulid.NewUlid().ToString();
        }

        public static TId Create()
        {
            return new TId();
        }

        public static TId FromString(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(value));

            // The object initializer overwrites the ULID generated by the parameterless
            // constructor, so the returned id holds exactly the given text, in any format.
            return new TId { Id = value };
        }

        public virtual int CompareTo(TId? other) =>
            other == null ? 1 : string.CompareOrdinal(Id, other.Id);

        public virtual int CompareTo(object? obj)
        {
            if (obj == null)
                return 1;

            if (obj is TId other)
                return CompareTo(other);

            throw new ArgumentException($"Object must be of type {typeof(TId)}");
        }

        public virtual bool Equals(TId? other) =>
            other == null ? false : Id == other.Id;

        protected override IEnumerable<object> GetEqualityComponents()
        {
            yield return Id;
        }

        /// <summary>
        /// Operatore di uguaglianza
        /// </summary>
        /// <param name="left">Oggetto di sinistra</param>
        /// <param name="right">Oggetto di destra</param>
        /// <returns>True se i due oggetti sono uguali, false altrimenti</returns>
        public static bool operator ==(UlidId<TId> left, UlidId<TId> right)
        {
            // Two nulls are equal and one null is unequal, so Equals is only reached with both
            // sides present.
            if (left is null && right is null)
                return true;

            if (left is null || right is null)
                return false;

            // right is typed as UlidId<TId> rather than TId, so this resolves to the object
            // overload inherited from ValueObject, which requires the same runtime type and
            // compares the Id strings.
            return left.Equals(right);
        }

        /// <summary>
        /// Operatore di disuguaglianza
        /// </summary>
        /// <param name="left">Oggetto di sinistra</param>
        /// <param name="right">Oggetto di destra</param>
        /// <returns>True se i due oggetti sono diversi, false altrimenti</returns>
        public static bool operator !=(UlidId<TId> left, UlidId<TId> right) => !(left == right);
    }
}
namespace Valnotia.CleanCore.Domain.ValueObjects
{
    /// <summary>
    /// Risolve la comparazione di oggetti attraverso le "Equality Components"
    /// </summary>
    public abstract class ValueObject
    {
        /// <summary>
        /// Ottiene le "Equality Components" dell'oggetto
        /// </summary>
        /// <returns>Equality Components come IEnumerable<object></returns>
        protected abstract IEnumerable<object> GetEqualityComponents();

        /// <summary>
        /// Shared by subclasses that declare their own operators, so they all apply the same null
        /// handling.
        /// </summary>
        protected static bool EqualOperator(ValueObject left, ValueObject right)
        {
            // The XOR is true when exactly one side is null, which makes the pair unequal without
            // calling Equals on a null reference.
            if ((object)left == null ^ (object)right == null)
            {
                return false;
            }

            // Casting to object forces a reference comparison; a plain left == right would call
            // this type's operator again and recurse without end. When both are null, the
            // reference check returns true.
            return left == (object)right || left.Equals(right);
        }

        protected static bool NotEqualOperator(ValueObject left, ValueObject right)
        {
            return !(EqualOperator(left, right));
        }

        /// <summary>
        /// Comparazione di oggetti attraverso le "Equality Components"
        /// </summary>
        /// <param name="obj">Oggetto da confrontare</param>
        /// <returns>True se i due oggetti sono uguali, false altrimenti</returns>
        public override bool Equals(object? obj)
        {
            // The runtime types must match exactly, so a NameId never equals a GuidId even when
            // their Guids are the same.
            if (obj == null || obj.GetType() != GetType())
            {
                return false;
            }

            var other = (ValueObject)obj;
            // SequenceEqual compares components pairwise with their default Equals, so the order
            // in which GetEqualityComponents yields them is part of the rule.
            return GetEqualityComponents().SequenceEqual(other.GetEqualityComponents());
        }

        /// <summary>
        /// Ottiene il codice hash dell'oggetto
        /// </summary>
        /// <returns>Codice hash</returns>
        public override int GetHashCode()
        {
            // Each component's hash is combined by XOR, with null components counting as 0, so
            // objects that are equal by components always produce the same hash.
            return GetEqualityComponents()
            .Select(x => x != null ? x.GetHashCode() : 0)
            .Aggregate((x, y) => x ^ y);
        }

        public static bool operator ==(ValueObject? a, ValueObject? b)
        {
            return EqualOperator(a, b);
        }

        public static bool operator !=(ValueObject a, ValueObject b)
        {
            return NotEqualOperator(a, b);
        }
    }
}

namespace Valnotia.CleanCore.Domain.Generators
{
    /// <summary>
    /// TabularKeyGenerator:
    /// <para>Generator to create a tabular entity key</para>
    /// </summary>
    public class TabularKeyGenerator
    {
        /// <summary>
        /// TabularKeyGenerator:
        /// <para>Generator constructor</para>
        /// </summary>
        public TabularKeyGenerator() { }

        /// <summary>
        /// GenerateKey:
        /// <para>Generate a tabular entity key</para>
        /// </summary>
        /// <returns></returns>
        public static string GenerateKey(string entityDescription)
        {
            // Check String Length
            if (entityDescription == null ||
                entityDescription.Length < 4)
            {
                // The minimum of 4 is checked on the raw text, before spaces, digits and
                // punctuation are stripped, so it does not guarantee four letters remain.
                throw new InvalidOperationException($"The entity description is not valid. Min Length >= {4}");
            }

            // Consensants and vowels, case-insensitive
            List<char> consonants = new List<char>();
            List<char> vowels = new List<char>();

            // Clean contents
            var cleanDescription = entityDescription.ToLower();
            // After lowercasing, everything outside a to z is removed, including digits, spaces
            // and accented letters.
            Regex generalPurposeRegex = new Regex("[^a-z]");
            cleanDescription = generalPurposeRegex.Replace(cleanDescription, "");

            // Classify cleaned description chars into consonants and vowels
            foreach (char c in cleanDescription)
            {
                // Only a, e, i, o and u count as vowels; y and every other remaining letter is a
                // consonant.
                if (c == 'a' ||
                    c == 'e' ||
                    c == 'i' ||
                    c == 'o' ||
                    c == 'u')
                {
                    vowels.Add(c);
                }
                else
                {
                    consonants.Add(c);
                }
            }

            // Checking constraints
            if (consonants.Count < 2)
            {
                // Input such as "Area" fails here because its only consonant is r, even though it
                // passes the length check.
                throw new InvalidOperationException($"The entity description is not valid. Consonants must be at least {2}");
            }
            if (vowels.Count < 1)
            {
                throw new InvalidOperationException($"The entity description is not valid. Vowels must be at least {1}");
            }


            // key construction
            var key = new StringBuilder();

            // add first 3 consonants
            foreach (var item in consonants)
            {
                // Up to three consonants are taken in order of appearance, with repeats kept. For
                // "Customer" the consonants c, s, t, m, r give "cst".
                key.Append(item);
                if (key.Length == 3) break;
            }
            if (key.Length < 3)
            {
                // When there are only two consonants, vowels fill the third slot. For "Boat", b
                // and t are followed by o, giving "bto".
                foreach (var item in vowels)
                {
                    key.Append(item);
                    if (key.Length == 3) break;
                }
            }

            // generate fourth character through algorithmic calculation
            int sumCharacters = 0;
            // The checksum sums the UTF-16 code units of the original description, not of the
            // cleaned text, so case, spaces and digits change the fourth letter.
            foreach (char c in entityDescription)
                sumCharacters += c;
            // The sum modulo 26 is mapped onto a to z. For "Customer" the code units 67, 117, 115,
            // 116, 111, 109, 101 and 114 total 850, and 850 % 26 = 18 gives 's'. For "Boat" the
            // total is 390, and 390 % 26 = 0 gives 'a'.
            key.Append((char)((sumCharacters % 26) + 97));

            // verifica lunghezza key prima di ritornarla
            if (key.Length < 4)
            {
                key.Append('x', 4 - key.Length);
            }
            else if (key.Length > 4)
            {
                key.Remove(4, key.Length - 4);
            }

            // The result is uppercase, giving "CSTS" for "Customer" and "BTOA" for "Boat".
            return key.ToString().ToUpperInvariant();
        }
    }
}
namespace Valnotia.CleanCore.Domain.Extensions
{
    public static class ErrorOrExtension
    {
        /// <summary>
        /// On error this returns default(TValue), which is null for reference types but the type's
        /// default value, such as 0, for value types.
        /// </summary>
        public static TValue? ValueOrNull<TValue>(this ErrorOr<TValue> result)
            => !result.IsError ? result.Value : default;

        /// <summary>
        /// Awaits the task and then applies the same rule as the synchronous overload; if the task
        /// itself faults, the exception propagates.
        /// </summary>
        public static async Task<TValue?> ValueOrNull<TValue>(this Task<ErrorOr<TValue>> resultTask)
        {
            var result = await resultTask;
            return !result.IsError ? result.Value : default;
        }

        /// <summary>
        /// When no prefix is given, the exception's Source is used. The message and the Data
        /// dictionary are passed on, so the exception object itself is not kept.
        /// </summary>
        public static ErrorOr<TValue> ToErrorOr<TValue>(this Exception ex, string? codePrefix = null)
            => CleanCoreErrors.UnexpectedError(codePrefix ?? ex.Source, ex.Message, ex.Data);
    }
}
namespace Valnotia.CleanCore.Domain.Extensions
{
    /// <summary>
    /// Predicate builder per costruire espressioni lambda in modo dinamico
    /// </summary>
    public static class PredicateBuilder
    {
        /// <summary>
        /// True and False are neutral seeds: start from True when chaining And, and from False when
        /// chaining Or.
        /// </summary>
        public static Expression<Func<T, bool>> True<T>() { return param => true; }
        public static Expression<Func<T, bool>> False<T>() { return param => false; }

        public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> expr1,
                                                            Expression<Func<T, bool>> expr2)
        {
            // Each lambda has its own ParameterExpression even when the names match, so expr2's
            // body is rewritten to use expr1's parameter. Without this, the combined lambda would
            // reference an unbound parameter and fail to compile or translate.
            var parameter = expr1.Parameters[0];
            var visitor = new ParameterRebinder(parameter);
            var left = expr1.Body;
            var right = visitor.Visit(expr2.Body);

            // AndAlso short-circuits. For example, x => x.A > 1 combined with y => y.B gives x =>
            // x.A > 1 && x.B.
            return Expression.Lambda<Func<T, bool>>(
                Expression.AndAlso(left, right),
                parameter);
        }

        public static Expression<Func<T, bool>> Or<T>(this Expression<Func<T, bool>> expr1,
                                                           Expression<Func<T, bool>> expr2)
        {
            // Uses the same rebinding as And, so the combined predicate has a single parameter,
            // the one from expr1.
            var parameter = expr1.Parameters[0];
            var visitor = new ParameterRebinder(parameter);
            var left = expr1.Body;
            var right = visitor.Visit(expr2.Body);

            // OrElse short-circuits, so the right side is only evaluated when the left side is
            // false.
            return Expression.Lambda<Func<T, bool>>(
                Expression.OrElse(left, right),
                parameter);
        }
    }
}
namespace Valnotia.CleanCore.Domain.Extensions
{
    /// <summary>
    /// Rewrites an expression tree so that every parameter node it visits becomes the one supplied
    /// to the constructor.
    /// </summary>
    public class ParameterRebinder : ExpressionVisitor
    {
        private readonly ParameterExpression _parameter;

        public ParameterRebinder(ParameterExpression parameter)
        {
            _parameter = parameter;
        }

        /// <summary>
        /// Any parameter node is replaced, whatever its name or type, without checking that it
        /// matches _parameter.
        /// </summary>
        protected override Expression VisitParameter(ParameterExpression node)
        {
            return _parameter;
        }
    }
}
namespace Valnotia.CleanCore.Domain.Extensions
{
    public static class ReflectionExtensions
    {
        /// <summary>
        /// Collections are rendered as their items joined by ", ", for example a List&lt;int&gt;
        /// holding 1 and 2 becomes "1, 2". Other values use ToString, and a null value gives "".
        /// </summary>
        public static string GetStringRepresentation(this PropertyInfo prop, object model)
        {
            if (prop == null)
            {
                return "";
            }

            // A null collection falls through to the "" below.
            if (IsCollectionProperty(prop) && prop.GetValue(model) is { } collection)
            {
                // IterateEnumerable is closed over the runtime type's element type (an array's
                // too) through reflection, because the element type is only known at run time.
                var method = typeof(ReflectionExtensions).GetMethod(nameof(IterateEnumerable));
                var genericMethod = method!.MakeGenericMethod(collection.GetType().GetTElementType());
                if (genericMethod.Invoke(null, new[] { collection }) is IEnumerable<string> items)
                {
                    return string.Join(", ", items);
                }
            }

            return prop.GetValue(model)?.ToString() ?? "";
        }

        /// <summary>
        /// Public because GetStringRepresentation finds it by name through GetMethod. Null items
        /// become "".
        /// </summary>
        public static IEnumerable<string> IterateEnumerable<T>(IEnumerable<T> enumerable)
        {
            foreach (var item in enumerable)
            {
                yield return item?.ToString() ?? "";
            }
        }

        public static bool IsCollectionProperty(this PropertyInfo prop)
        {
            if (prop == null)
            {
                return false;
            }

            // string implements IEnumerable but is excluded, so it is treated as a scalar value.
            return typeof(System.Collections.IEnumerable).IsAssignableFrom(prop.PropertyType) && prop.PropertyType != typeof(string);
        }

        /// <summary>
        /// Returns the element type of a sequence, or the type itself when no IEnumerable&lt;T&gt;
        /// is found. For example int[] gives int, List&lt;string&gt; gives string, and string gives
        /// string.
        /// </summary>
        public static Type GetTElementType(this Type seqType)
        {
            Type ienum = seqType.FindIEnumerable();
            if (ienum == null) return seqType;
            return ienum.GetGenericArguments()[0];
        }

        /// <summary>
        /// Searches in this order: arrays, the type's own generic arguments, its interfaces
        /// recursively, and then its base class chain. Returns null when nothing matches.
        /// </summary>
        public static Type FindIEnumerable(this Type seqType)
        {
            if (seqType == null || seqType == typeof(string)) return null!;
            if (seqType.IsArray)
                return typeof(IEnumerable<>).MakeGenericType(seqType.GetElementType());

            if (seqType.IsGenericType)
            {
                // Each generic argument is tried as the element type. For Dictionary<K, V> neither
                // IEnumerable<K> nor IEnumerable<V> matches, so the search moves on to the
                // interfaces and finds IEnumerable<KeyValuePair<K, V>>.
                foreach (Type arg in seqType.GetGenericArguments())
                {
                    Type ienum = typeof(IEnumerable<>).MakeGenericType(arg);
                    if (ienum.IsAssignableFrom(seqType))
                    {
                        return ienum;
                    }
                }
            }

            Type[] ifaces = seqType.GetInterfaces();
            if (ifaces != null && ifaces.Length > 0)
            {
                foreach (Type iface in ifaces)
                {
                    Type ienum = iface.FindIEnumerable();
                    if (ienum != null) return ienum;
                }
            }

            if (seqType.BaseType != null && seqType.BaseType != typeof(object))
            {
                return seqType.BaseType.FindIEnumerable();
            }

            return null!;
        }

        public static bool IsNullableProperty(this PropertyInfo property)
        {
            // Every reference type counts as nullable, whatever its nullable annotations say.
            if (!property.PropertyType.IsValueType)
            {
                // Reference type
                return true;
            }

            // Covers Nullable<T> properties such as int?.
            if (Nullable.GetUnderlyingType(property.PropertyType) != null)
            {
                // Nullable value type
                return true;
            }

            return false;
        }

        /// <summary>
        /// Byte, SByte and Char fall through to false. Enums report the type code of their
        /// underlying type, so an int-backed enum returns true. Nullable&lt;int&gt; has
        /// TypeCode.Object and returns false.
        /// </summary>
        public static bool IsNumericTypeCode(this Type type)
        {
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                case TypeCode.UInt64:
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                case TypeCode.Decimal:
                case TypeCode.Double:
                case TypeCode.Single:
                    return true;

                default:
                    return false;
            }
        }

        public static bool IsBooleanTypeCode(this Type type)
        {
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean:
                    return true;

                default:
                    return false;
            }
        }

        public static bool IsDateTimeTypeCode(this Type type)
        {
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.DateTime:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns a dictionary containing the original siblings when there is at least a difference
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="siblings"></param>
        /// <returns></returns>
        public static Dictionary<string, object?> GetChangedValues<T>(this (T Original, T New) siblings)
        {
            // Maps property names to the values held by Original, not New, for every property that
            // differs.
            var changedValuesOriginal = new Dictionary<string, object?>();

            // Properties whose names appear on ITrackableEntity are skipped by name, so
            // differences in them never show up in the result.
            var iTrackableEntityProperties = typeof(ITrackableEntity).GetProperties()
                .Select(p => p.Name);

            // Properties are taken from the static type T, so only those visible on T are
            // compared. Read-only properties, including computed ones, are ignored.
            foreach (PropertyInfo prop in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanWrite && !iTrackableEntityProperties.Contains(p.Name)))
            {
                var valueOriginal = prop.GetValue(siblings.Original);
                var valueNew = prop.GetValue(siblings.New);

                if (IsCollectionProperty(prop))
                {
                    var iValueOriginal = valueOriginal as System.Collections.IEnumerable;
                    var iValueNew = valueNew as System.Collections.IEnumerable;

                    // A collection counts as changed when exactly one side is null or when the
                    // items differ in order or in Equals. For example [1, 2] and [2, 1] differ.
                    if (iValueOriginal is null && iValueNew is null)
                    {
                        continue; // both collections are null so consider them equal
                    }
                    if (!(iValueOriginal is not null && iValueNew is not null &&
                        iValueOriginal.Cast<object>().SequenceEqual(iValueNew.Cast<object>())))
                    {
                        changedValuesOriginal.Add(prop.Name, valueOriginal);
                    }
                }
                else
                {
                    // The static object.Equals handles null on either side and otherwise uses the
                    // value's own Equals, so value objects compare by their components.
                    if (!Equals(valueOriginal, valueNew))
                    {
                        changedValuesOriginal.Add(prop.Name, valueOriginal);
                    }
                }
            }

            return changedValuesOriginal;
        }
    }
}
namespace Valnotia.CleanCore.Domain.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Puts a space before every uppercase letter and trims the leading one, so "PurchaseOrder"
        /// becomes "Purchase Order" and "HTTPRequest" becomes "H T T P Request". Null and empty
        /// input are returned unchanged.
        /// </summary>
        public static string SplitCamelCase(this string source)
        {
            if (string.IsNullOrEmpty(source))
            {
                return source;
            }

            return Regex.Replace(
                source,
                "([A-Z])",
                " $1",
                RegexOptions.Compiled
            ).Trim();
        }
    }
}
namespace Valnotia.CleanCore.Domain.Events
{
    /// <summary>
    /// Queued by AuditableEntity.Created.
    /// </summary>
    public class EntityCreationEvent : Common.BaseEntityEvent
    {
        public EntityCreationEvent(Common.IEntity entity) : base(entity)
        {
        }
    }
}
namespace Valnotia.CleanCore.Domain.Events
{
    /// <summary>
    /// Queued by AuditableEntity.Deleted.
    /// </summary>
    public class EntityDeletedEvent : Common.BaseEntityEvent
    {
        public EntityDeletedEvent(Common.IEntity entity) : base(entity)
        {
        }
    }
}
namespace Valnotia.CleanCore.Domain.Events
{
    /// <summary>
    /// Queued by AuditableEntity.Modified.
    /// </summary>
    public class EntityModifiedEvent : Common.BaseEntityEvent
    {
        public EntityModifiedEvent(Common.IEntity entity) : base(entity)
        {
        }
    }
}

namespace Valnotia.CleanCore.Domain.Entities
{
    /// <summary>
    /// Rappresenta il risultato di un'operazione di upsert per singola riga obj
    /// </summary>
    public class BatchResult
    {
        /// <summary>
        /// Flag boolean per identificare il successo dell'operazione
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// Lista di Id delle righe obj affette dall'operazione
        /// </summary>
        public List<string>? AffectedRows { get; set; }

        /// <summary>
        /// Lista di righe obj saltate durante l'operazione
        /// </summary>
        public List<string>? SkippedRows { get; set; }

        /// <summary>
        /// Both row lists start out null, not empty.
        /// </summary>
        public BatchResult(){ }
    }
}
namespace Valnotia.CleanCore.Domain.Entities
{
    public class LastSyncData
    {
        public Guid Id { get; set; }
        public string EntityName { get; set; } = string.Empty!;
        public DateTimeOffset LastSyncDate { get; set; }

        public LastSyncData()
        {
            // Every instance gets a fresh Guid, which can be overwritten through the public
            // setter.
            Id = Guid.NewGuid();
        }
    }
}

namespace Valnotia.CleanCore.Domain.Entities
{
    public class ValidationRules
    {
        public HashSet<Type> AllowedTypes { get; set; } = new();
        public Dictionary<Type, HashSet<string>> AllowedProperties { get; set; } = new();
        public HashSet<MethodInfo> AllowedMethods { get; set; } = new();
        /// <summary>
        /// New instances start with empty collections and a depth of 3.
        /// </summary>
        public int MaxDepth { get; set; } = 3;
    }
}
namespace Valnotia.CleanCore.Domain.Common
{
    using Valnotia.CleanCore.Domain.Attributes;
    using Valnotia.CleanCore.Domain.Events;

    /// <summary>
    /// Representa un'entità equipaggiata con proprietà audit trail
    /// </summary>
    [QuerySafe]
    public abstract class AuditableEntity : Entity, IEntity, ITrackableEntity
    {
        /// <summary>
        /// Ottiene l'Unix Timestamp della data di creazione dell'entità
        /// </summary>
        [QuerySafe]
        public DateTimeOffset CreatedAt { get; protected set; }

        /// <summary>
        /// Ottiene il nome dell'utente che ha creato l'entità
        /// </summary>
        public string CreatedBy { get; protected set; } = default!;

        /// <summary>
        /// Ottiene l'Unix Timestamp della data dell'ultima modifica effettuata sull'entità
        /// </summary>
        [QuerySafe]
        public DateTimeOffset LastModifiedAt { get; protected set; }

        /// <summary>
        /// Ottiene il nome dell'utente che ha effettuato l'ultima modifica all'entità
        /// </summary>
        public string LastModifiedBy { get; protected set; } = default!;

        /// <summary>
        /// Ottiene l'Unix Timestamp della data di cancellazione dell'entità (null se non cancellata)
        /// </summary>
        [QuerySafe]
        public DateTimeOffset? DeletedAt { get; protected set; }

        /// <summary>
        /// Ottiene il nome dell'utente che ha cancellato l'entità
        /// </summary>
        public string DeletedBy { get; protected set; } = default!;

        // Flag booleano per determinare se l'entità è cancellata logicamente
        public bool IsDeleted => DeletedAt.HasValue;

        /// <summary>
        /// Ottiene la versione dell'entità
        /// </summary>
        [ConcurrencyCheck]
        public int RowVersion { get; set; }

        /// <summary>
        /// Imposta le informazioni relative alla creazione dell'entità
        /// </summary>
        /// <param name="by">Nome dell'utente che ha effettuato la creazione dell'entità</param>
        /// <param name="when">Data di creazione dell'entità (se non specificata verrà usata la data corrente)</param>
        public virtual void Created(string? by = null, DateTimeOffset? when = null)
        {
            // If when is omitted, the local clock is used, and by falls back to "system". The
            // creation values are also copied into the last-modified fields.
            CreatedAt = when ?? DateTimeOffset.Now;
            LastModifiedAt = CreatedAt;
            CreatedBy = by ?? "system";
            LastModifiedBy = by ?? "system";
            // Each call queues another event; repeated calls are not merged.
            AddDomainEvent(new EntityCreationEvent(this));
        }

        /// <summary>
        /// Imposta le informazioni relative alla modifica dell'entità
        /// </summary>
        /// <param name="by">Nome dell'utente che ha effettuato la modifica</param>
        /// <param name="when">Data di modifica (se non specificata verrà usata la data corrente)</param>
        public virtual void Modified(string? by = null, DateTimeOffset? when = null)
        {
            // Only the last-modified fields change; the creation and deletion fields are left as
            // they are.
            LastModifiedAt = when ?? DateTimeOffset.Now;
            LastModifiedBy = by ?? "system";
            AddDomainEvent(new EntityModifiedEvent(this));
        }

        /// <summary>
        /// Imposta le informazioni relative alla cancellazione dell'entità
        /// </summary>
        /// <param name="by">Nome dell'utente che ha effettuato la cancellazione</param>
        /// <param name="when">Data di cancellazione (se non specificata verrà usata la data corrente)</param>
        public virtual void Deleted(string? by = null, DateTimeOffset? when = null)
        {
            // This is a logical deletion: setting DeletedAt turns IsDeleted true, after which
            // Mutate and Update reject every change. The last-modified fields are not touched.
            DeletedAt = when ?? DateTimeOffset.Now;
            DeletedBy = by ?? "system";
            AddDomainEvent(new EntityDeletedEvent(this));
        }
    }
}
namespace Valnotia.CleanCore.Domain.Common
{
    using Valnotia.CleanCore.Domain.Attributes;

    /// <summary>
    /// Rappresenta base per un'entità 
    /// </summary>
    [QuerySafe]
    public abstract class BaseEntity: AuditableEntity
    {
        /// <summary>
        /// Chooses a label by property name in the order Name, Description, Title and then Id. An
        /// entity of type Order that has only Id 5 prints "Order - 5". A Name property whose value
        /// is null prints as an empty string rather than falling through to the next name.
        /// </summary>
        public override string ToString()
        {
            var type = GetType();
            var props = type.GetProperties();
            var result = new StringBuilder();

            var name = props.FirstOrDefault(p => p.Name == "Name");
            var desc = props.FirstOrDefault(p => p.Name == "Description");
            var title = props.FirstOrDefault(p => p.Name == "Title");
            var id = props.FirstOrDefault(p => p.Name == "Id");

            if (name != null) result.Append(name.GetValue(this));
            else if (desc != null) result.Append(desc.GetValue(this));
            else if (title != null) result.Append(title.GetValue(this));
            else if (id != null)
            {
                result.Append(type.Name);
                result.Append(" - ");
                result.Append(id.GetValue(this));
            }
            else
            {
                result.Append(type.Name);
            }

            return result.ToString();
        }
    }
}
namespace Valnotia.CleanCore.Domain.Common
{
    using System.Collections.Concurrent;
    using Valnotia.CleanCore.Domain.Extensions;
    using Valnotia.CleanCore.Domain.ValueObjects;
    using Valnotia.CleanCore.Domain.Attributes;

    /// <summary>
    /// Rappresenta la base per un'entità
    /// </summary>
    [QuerySafe]
    public abstract class BaseEntity<TId, TEntity>
        : BaseEntity, IEntity<TId, TEntity>
        where TId : IEquatable<TId>
        where TEntity : class, IEntity<TId, TEntity>
    {
        /// <inheritdoc/>
        public abstract ErrorOr<TEntity> Validate();

        /// <inheritdoc/>
        public abstract ErrorOr<TEntity> InnerUpdate(TEntity entity);
        
        // Cache for DomainEntityReferenceType
        private static readonly ConcurrentDictionary<Type, DomainEntityReferenceType> _domainEntityReferenceTypeCache = new();

        /// <summary>
        /// Ottiene il tipo di riferimento dell'entità
        /// </summary>
        /// <returns>Tipo di riferimento dell'entità</returns>
        public static DomainEntityReferenceType ReferenceType()
        {
            // Check if the result is already cached
            if (_domainEntityReferenceTypeCache.TryGetValue(typeof(TEntity), out var cachedReferenceType))
            {
                // Each TEntity is resolved once and then served from the cache on later calls.
                return cachedReferenceType;
            }

            // ensure reference type
            var attribute = typeof(TEntity).GetCustomAttribute<Attributes.DomainEntityReferenceAttribute>();
            DomainEntityReferenceType output;
            if (attribute != null)
            {
                output = new DomainEntityReferenceType(attribute.Name, attribute.Description);
            }
            else
            {
                var name = typeof(TEntity).Name;
                output = new DomainEntityReferenceType(name, name.SplitCamelCase());
            }

            // Cache the result
            _domainEntityReferenceTypeCache.TryAdd(typeof(TEntity), output);

            return output;
        }

        /// <summary>
        /// Genera l'Id dell'entità
        /// </summary>
        public abstract TId GenerateId();

        /// <summary>
        /// Instanzia un'entità di dominio
        /// </summary>
        protected BaseEntity() { }

        /// <summary>
        /// Instanzia un'entità di dominio a partire da un Id
        /// </summary>
        /// <param name="id">Identiticativo generato</param>
        protected BaseEntity(TId id) => Id = id;

        /// <summary>
        /// Identificativo associato all'entità
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [SearchBy]
        [QuerySafe]
        public virtual TId Id { get; set; } = default!;

        /// <summary>
        /// UpdateMethod returns the mutated version of the Entity, applying the updated entity passed as argument
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public ErrorOr<TEntity> Update(TEntity entity)
        {
            // The pending event list is created if it is null and then replaced with the incoming
            // entity's events, so events already queued on this instance are discarded.
            _domainEvents ??= new List<Common.BaseEntityEvent>();
            _domainEvents.Clear();
            _domainEvents.AddRange(entity.DomainEvents);

            // RowVersion is the optimistic-concurrency marker. When the versions match, the
            // property comparison is skipped.
            if (entity.RowVersion != RowVersion)
            {
                // When the versions differ, the update is still accepted if RowVersion is the only
                // difference. For example, this entity at version 3 and an incoming copy at
                // version 2 that also changes Name give {Name, RowVersion}, a count of 2, so a
                // concurrency error is returned.
                var changedValuesOriginal = (this as TEntity, entity).GetChangedValues();
                if (changedValuesOriginal.Count != 1 || !changedValuesOriginal.ContainsKey("RowVersion"))
                {
                    // The error carries the entity type name, the Id and the original values of
                    // the conflicting properties.
                    return CleanCoreErrors.DomainConcurrencyError(ReferenceType().Name, Id, changedValuesOriginal);
                }
            }
            // The incoming entity is applied through Mutate, so the deletion check and the final
            // Validate run here too.
            return Mutate(result => result.InnerUpdate(entity));
        }

        /// <summary>
        /// Mutate returns the mutated version of the Entity, applying the mutation passed as argument
        /// </summary>
        /// <param name="mutation"></param>
        /// <returns></returns>
        public ErrorOr<TEntity> Mutate(Func<TEntity, ErrorOr<TEntity>> mutation)
        {
            // The deleted-entity error object is built on every call, because it is an argument,
            // but it is returned only when IsDeleted is true. Each step runs only if the previous
            // one succeeded.
            return this.ToErrorOr()
                .FailIf(entity => entity.IsDeleted,
                    CleanCoreErrors.DeletedEntityError(Id))
                .Then(entity => mutation((entity as TEntity)!))
                .Then(result => result.Validate());
        }
    }
}
namespace Valnotia.CleanCore.Domain.Common
{
    public abstract class BaseEntityEvent : IDomainEvent
    {
        public BaseEntityEvent(IEntity entity)
        {
            // Holds a reference to the entity, not a copy, so later changes to the entity are
            // visible through the event.
            Entity = entity;
            // Recorded in UTC at construction, while the audit timestamps on AuditableEntity
            // default to local DateTimeOffset.Now.
            OccurredOn = DateTime.UtcNow;
        }

        public IEntity Entity { get; protected set; }

        public DateTime OccurredOn { get; protected set; }
    }
}
namespace Valnotia.CleanCore.Domain.Common
{
    /// <summary>
    /// Rappresenta la base per un'entità tabellare
    /// </summary>
    public abstract class BaseTabular : ITabular
    {
        /// <summary>
        /// Identificativo dell'entità tabellare
        /// </summary>
        public string Key { get; set; } = default!;

        /// <summary>
        /// Descrizione dell'entità tabellare
        /// </summary>
        public string Description { get; set; } = default!;
    }
}
