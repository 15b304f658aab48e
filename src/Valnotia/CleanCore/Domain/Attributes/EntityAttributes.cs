/*
 * Attributes read by reflection: QuerySafe marks what secure queries may reach, SearchBy the string
 * properties a free-text search tests, DomainEntityReference the name and description of an
 * entity type.
 */
namespace Valnotia.CleanCore.Domain.Attributes
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, Inherited = true)]
    public class QuerySafeAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class SearchByAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class DomainEntityReferenceAttribute : Attribute
    {
        public string Name { get; }
        public string Description { get; }

        public DomainEntityReferenceAttribute(string name, string description)
        {
            Name = name;
            Description = description;
        }
    }
}
