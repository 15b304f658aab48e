namespace Valnotia.CleanCore.Errors {
    using System;

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class CleanCoreErrorsResources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal CleanCoreErrorsResources() {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Valnotia.CleanCore.Errors.CleanCoreErrorsResources", typeof(CleanCoreErrorsResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Unexpected error performing application operation..
        /// </summary>
        public static string CleanCore_Application_ApplicationUnexpectedError {
            get {
                return ResourceManager.GetString("CleanCore.Application.ApplicationUnexpectedError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to bad request.
        /// </summary>
        public static string CleanCore_Application_Http_HttpGenericStatusCodeError_BadRequest {
            get {
                return ResourceManager.GetString("CleanCore.Application.Http.HttpGenericStatusCodeError.BadRequest", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to conflict.
        /// </summary>
        public static string CleanCore_Application_Http_HttpGenericStatusCodeError_Conflict {
            get {
                return ResourceManager.GetString("CleanCore.Application.Http.HttpGenericStatusCodeError.Conflict", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to forbidden.
        /// </summary>
        public static string CleanCore_Application_Http_HttpGenericStatusCodeError_Forbidden {
            get {
                return ResourceManager.GetString("CleanCore.Application.Http.HttpGenericStatusCodeError.Forbidden", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to generic error.
        /// </summary>
        public static string CleanCore_Application_Http_HttpGenericStatusCodeError_GenericError {
            get {
                return ResourceManager.GetString("CleanCore.Application.Http.HttpGenericStatusCodeError.GenericError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to internal server error.
        /// </summary>
        public static string CleanCore_Application_Http_HttpGenericStatusCodeError_InternalServerError {
            get {
                return ResourceManager.GetString("CleanCore.Application.Http.HttpGenericStatusCodeError.InternalServerError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to not found.
        /// </summary>
        public static string CleanCore_Application_Http_HttpGenericStatusCodeError_NotFound {
            get {
                return ResourceManager.GetString("CleanCore.Application.Http.HttpGenericStatusCodeError.NotFound", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to precondition failed.
        /// </summary>
        public static string CleanCore_Application_Http_HttpGenericStatusCodeError_PreconditionFailed {
            get {
                return ResourceManager.GetString("CleanCore.Application.Http.HttpGenericStatusCodeError.PreconditionFailed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to too many requests.
        /// </summary>
        public static string CleanCore_Application_Http_HttpGenericStatusCodeError_TooManyRequests {
            get {
                return ResourceManager.GetString("CleanCore.Application.Http.HttpGenericStatusCodeError.TooManyRequests", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to unauthorized.
        /// </summary>
        public static string CleanCore_Application_Http_HttpGenericStatusCodeError_Unauthorized {
            get {
                return ResourceManager.GetString("CleanCore.Application.Http.HttpGenericStatusCodeError.Unauthorized", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to unsupported media type.
        /// </summary>
        public static string CleanCore_Application_Http_HttpGenericStatusCodeError_UnsupportedMediaType {
            get {
                return ResourceManager.GetString("CleanCore.Application.Http.HttpGenericStatusCodeError.UnsupportedMediaType", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to upgrade required.
        /// </summary>
        public static string CleanCore_Application_Http_HttpGenericStatusCodeError_UpgradeRequired {
            get {
                return ResourceManager.GetString("CleanCore.Application.Http.HttpGenericStatusCodeError.UpgradeRequired", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to An error occurred while reading JSON from the HTTP response..
        /// </summary>
        public static string CleanCore_Application_Http_HttpReadJsonError {
            get {
                return ResourceManager.GetString("CleanCore.Application.Http.HttpReadJsonError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to An error occurred while making the HTTP request..
        /// </summary>
        public static string CleanCore_Application_Http_HttpRequestError {
            get {
                return ResourceManager.GetString("CleanCore.Application.Http.HttpRequestError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Accessing property &apos;{0}&apos; on type &apos;{1}&apos; is not allowed..
        /// </summary>
        public static string CleanCore_Application_QuerySecurity_QueryAccessToPropertyNotAllowedError {
            get {
                return ResourceManager.GetString("CleanCore.Application.QuerySecurity.QueryAccessToPropertyNotAllowedError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Using &apos;{0}&apos; operator is not allowed in queries..
        /// </summary>
        public static string CleanCore_Application_QuerySecurity_QueryIsAsOperatorsNotAllowedError {
            get {
                return ResourceManager.GetString("CleanCore.Application.QuerySecurity.QueryIsAsOperatorsNotAllowedError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The query exceeds the maximum allowed depth of {0}..
        /// </summary>
        public static string CleanCore_Application_QuerySecurity_QueryMaxDepthExceededError {
            get {
                return ResourceManager.GetString("CleanCore.Application.QuerySecurity.QueryMaxDepthExceededError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Method &apos;{0}&apos; on type &apos;{1}&apos; is not allowed..
        /// </summary>
        public static string CleanCore_Application_QuerySecurity_QueryMethodNotAllowedError {
            get {
                return ResourceManager.GetString("CleanCore.Application.QuerySecurity.QueryMethodNotAllowedError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Querying on type &apos;{0}&apos; is not allowed..
        /// </summary>
        public static string CleanCore_Application_QuerySecurity_QueryOnTypeNotAllowedError {
            get {
                return ResourceManager.GetString("CleanCore.Application.QuerySecurity.QueryOnTypeNotAllowedError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No query validator is configured for the entity type &apos;{0}&apos;.
        /// </summary>
        public static string CleanCore_Application_QueryValidator_QueryValidatorNotFoundForEntityError {
            get {
                return ResourceManager.GetString("CleanCore.Application.QueryValidator.QueryValidatorNotFoundForEntityError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Skip value cannot be negative..
        /// </summary>
        public static string CleanCore_Application_QueryValidator_SkipNegativeError {
            get {
                return ResourceManager.GetString("CleanCore.Application.QueryValidator.SkipNegativeError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Take value cannot be negative..
        /// </summary>
        public static string CleanCore_Application_QueryValidator_TakeNegativeError {
            get {
                return ResourceManager.GetString("CleanCore.Application.QueryValidator.TakeNegativeError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to ThenBy/ThenByDescending can only be used immediately after an OrderBy/OrderByDescending or another ThenBy/ThenByDescending operation..
        /// </summary>
        public static string CleanCore_Application_QueryValidator_ThenByOrderByPrecedenceError {
            get {
                return ResourceManager.GetString("CleanCore.Application.QueryValidator.ThenByOrderByPrecedenceError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to An error occurred while executing the remote query..
        /// </summary>
        public static string CleanCore_Application_RemoteQueryError {
            get {
                return ResourceManager.GetString("CleanCore.Application.RemoteQueryError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to A security error occurred while executing the query. Message: {0}..
        /// </summary>
        public static string CleanCore_Application_SecureQueryError {
            get {
                return ResourceManager.GetString("CleanCore.Application.SecureQueryError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Failed to create local expression from remote expression..
        /// </summary>
        public static string CleanCore_Application_SecureQueryLocalExpressionCreationFailed {
            get {
                return ResourceManager.GetString("CleanCore.Application.SecureQueryLocalExpressionCreationFailed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cannot synchronize because there are {0} local pending changes..
        /// </summary>
        public static string CleanCore_Application_Synchronization_SynchronizationLocalPendingChangesError {
            get {
                return ResourceManager.GetString("CleanCore.Application.Synchronization.SynchronizationLocalPendingChangesError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Synchronization can only be performed from local to remote..
        /// </summary>
        public static string CleanCore_Application_Synchronization_SynchronizationLocalToRemoteOnlyViolationError {
            get {
                return ResourceManager.GetString("CleanCore.Application.Synchronization.SynchronizationLocalToRemoteOnlyViolationError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cannot synchronize while offline..
        /// </summary>
        public static string CleanCore_Application_Synchronization_SynchronizationOfflineError {
            get {
                return ResourceManager.GetString("CleanCore.Application.Synchronization.SynchronizationOfflineError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Synchronization can only be performed from remote to local..
        /// </summary>
        public static string CleanCore_Application_Synchronization_SynchronizationRemoteToLocalOnlyViolationError {
            get {
                return ResourceManager.GetString("CleanCore.Application.Synchronization.SynchronizationRemoteToLocalOnlyViolationError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Entity {0} is deleted.
        /// </summary>
        public static string CleanCore_Domain_DeletedEntityError {
            get {
                return ResourceManager.GetString("CleanCore.Domain.DeletedEntityError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to A concurrency conflict occurred in domain &apos;{0}&apos; for entity with ID &apos;{1}&apos;..
        /// </summary>
        public static string CleanCore_Domain_DomainConcurrencyError {
            get {
                return ResourceManager.GetString("CleanCore.Domain.DomainConcurrencyError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to An unexpected error occurred in the domain layer. Message: {0}.
        /// </summary>
        public static string CleanCore_Domain_DomainUnexpectedError {
            get {
                return ResourceManager.GetString("CleanCore.Domain.DomainUnexpectedError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to An update operation requires the entity to have a valid identifier..
        /// </summary>
        public static string CleanCore_Domain_DomainUpdateMissingIdError {
            get {
                return ResourceManager.GetString("CleanCore.Domain.DomainUpdateMissingIdError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to An error occurred during database update. Source: {0}, Message: {1}.
        /// </summary>
        public static string CleanCore_Infrastructure_EFCore_EfCoreDbUpdateError {
            get {
                return ResourceManager.GetString("CleanCore.Infrastructure.EFCore.EfCoreDbUpdateError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to An error occurred in Elasticsearch. Index: {0}, Debug Information: {1}.
        /// </summary>
        public static string CleanCore_Infrastructure_Elasticsearch_ElasticsearchError {
            get {
                return ResourceManager.GetString("CleanCore.Infrastructure.Elasticsearch.ElasticsearchError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Entity of type &apos;{0}&apos; with ID &apos;{1}&apos; was not found..
        /// </summary>
        public static string CleanCore_Infrastructure_EntityNotFoundError {
            get {
                return ResourceManager.GetString("CleanCore.Infrastructure.EntityNotFoundError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The identifier provided for the find operation on entity &apos;{0}&apos; is null. Id: {1}.
        /// </summary>
        public static string CleanCore_Infrastructure_FindByNullIdError {
            get {
                return ResourceManager.GetString("CleanCore.Infrastructure.FindByNullIdError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The infrastructure implementation &apos;{0}&apos; does not support secure query feature &apos;{1}&apos;..
        /// </summary>
        public static string CleanCore_Infrastructure_InfrastructureSecureQueryNotSupported {
            get {
                return ResourceManager.GetString("CleanCore.Infrastructure.InfrastructureSecureQueryNotSupported", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to An unexpected error occurred in the infrastructure layer. Message: {0}.
        /// </summary>
        public static string CleanCore_Infrastructure_InfrastructureUnexpectedError {
            get {
                return ResourceManager.GetString("CleanCore.Infrastructure.InfrastructureUnexpectedError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Tabular data already exists. Seeding operation aborted..
        /// </summary>
        public static string CleanCore_Infrastructure_Tabular_TabularDuplicateSeedError {
            get {
                return ResourceManager.GetString("CleanCore.Infrastructure.Tabular.TabularDuplicateSeedError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Tenant not found..
        /// </summary>
        public static string CleanCore_Infrastructure_TenantNotFoundError {
            get {
                return ResourceManager.GetString("CleanCore.Infrastructure.TenantNotFoundError", resourceCulture);
            }
        }
    }
}
