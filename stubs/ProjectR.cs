/*
 * Small working replacement of the ProjectR mapping package, which NuGet doesn't serve here: the
 * Mapper base whose subclasses write ProjectGenerated/BuildGenerated, a resolver that finds the
 * Mapper subclass of a pair in the loaded assemblies, AddMapperResolver to register it,
 * and the two marker attributes.
 */
using System.Collections.Concurrent;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using ProjectR.Services;

namespace ProjectR
{
    public abstract class Mapper<TSource, TDto>
    {
        public TDto Project(TSource source) => ProjectGenerated(source);

        public TSource Build(TDto dto) => BuildGenerated(dto);

        public abstract TDto ProjectGenerated(TSource source);

        public abstract TSource BuildGenerated(TDto dto);
    }

    public static class MapperServiceCollectionExtensions
    {
        public static IServiceCollection AddMapperResolver(this IServiceCollection services)
            => services.AddSingleton<IMapperResolver, MapperResolver>();
    }
}

namespace ProjectR.Services
{
    public interface IMapperResolver
    {
        Mapper<TSource, TDto> GetMapper<TSource, TDto>();
    }

    public class MapperResolver(IServiceProvider services) : IMapperResolver
    {
        private readonly ConcurrentDictionary<Type, object> _mappers = new();

        public Mapper<TSource, TDto> GetMapper<TSource, TDto>()
            => (Mapper<TSource, TDto>)_mappers.GetOrAdd(typeof(Mapper<TSource, TDto>), Find);

        private object Find(Type mapperType)
        {
            var type = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(LoadableTypes)
                .FirstOrDefault(t => !t.IsAbstract && mapperType.IsAssignableFrom(t))
                ?? throw new InvalidOperationException($"No mapper found for {mapperType}.");
            return ActivatorUtilities.CreateInstance(services, type);
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException ex) { return ex.Types.OfType<Type>(); }
        }
    }
}

namespace ProjectR.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class GeneratorExcludeAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DtoAttribute<T> : Attribute
    {
    }
}
