/*
 * Tag sent with status notifications; Generic is the default value.
 */
namespace Valnotia.Net.ServiceManagement.Application.Enums;

public enum ServiceTypeHint
{
    Generic,
    NativeManagingOwnNotification
}
