/*
 * Declares the single operation that supplies the running application's ApplicationInfo.
 */
using Valnotia.Net.Framework.Domain.Entities.Software;

namespace Valnotia.Net.Framework.Domain.Services;

public interface IApplicationInfoProvider
{
    ApplicationInfo GetCurrentApplicationInfo();

}
