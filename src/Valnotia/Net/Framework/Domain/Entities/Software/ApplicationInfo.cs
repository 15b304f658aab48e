/*
 * Carries five descriptive values about the running application, all set once by the constructor
 * and read-only afterwards. The constructor parameters share the property names, which is why each
 * assignment needs the this qualifier.
 */
namespace Valnotia.Net.Framework.Domain.Entities.Software;

public class ApplicationInfo
{
    public ApplicationInfo(string Name, string Version, DateTime ReleaseDate, string Company, string Environment)
    {
        this.Name = Name;
        this.Version = Version;
        this.ReleaseDate = ReleaseDate;
        this.Company = Company;
        this.Environment = Environment;
    }

    public string Name { get; }
    public string Version { get; }
    public DateTime ReleaseDate { get; }
    public string Company { get; }
    public string Environment { get; }
}
