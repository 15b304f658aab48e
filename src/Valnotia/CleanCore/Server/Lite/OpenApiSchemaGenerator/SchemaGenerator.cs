/*
 * The OpenAPI schema generator is Swashbuckle.AspNetCore.SwaggerGen's; these names bring its types
 * into the namespace the host imports.
 */
global using SchemaRepository = Swashbuckle.AspNetCore.SwaggerGen.SchemaRepository;
global using SchemaGenerator = Swashbuckle.AspNetCore.SwaggerGen.SchemaGenerator;
global using SchemaGeneratorOptions = Swashbuckle.AspNetCore.SwaggerGen.SchemaGeneratorOptions;
global using JsonSerializerDataContractResolver = Swashbuckle.AspNetCore.SwaggerGen.JsonSerializerDataContractResolver;

namespace Valnotia.CleanCore.Server.Lite.OpenApiSchemaGenerator
{
}
