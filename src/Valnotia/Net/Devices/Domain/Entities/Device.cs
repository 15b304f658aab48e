/*
 * Holds the shared fields of a network device and implements the base entity's checks and updates:
 * Validate tests the address and port, and InnerUpdate copies edited values from another instance.
 */
using ErrorOr;
using System;
using Valnotia.CleanCore.Domain.Attributes;
using Valnotia.CleanCore.Domain.Common;
using Valnotia.Net.Framework.Enums;

namespace Valnotia.Net.Devices.Domain.Entities
{
    [QuerySafeAttribute]
    public abstract class Device<TEntity>:UuidEntity<TEntity> where TEntity:Device<TEntity>
    {
        [QuerySafeAttribute]
        public String Name { get; set; }

        [QuerySafeAttribute]
        public String Ip { get; set; }

        public Int32 Port { get; set; }
        [QuerySafeAttribute]
        public DeviceType DeviceType { get; protected set; }


        public override ErrorOr<TEntity> Validate()
        {
            // Ip must be non-empty and Port must lie within 1..65535, so 0 and 65536 fail while
            // 65535 passes; a failed check turns the result into an error instead of the entity.
            return this
                .ToErrorOr()
                .FailIf(x => string.IsNullOrEmpty(x.Ip), Error.Validation("Il nome e' richiesto"))
                .FailIf(x => x.Port<=0 || x.Port > 65535, Error.Validation("Ip is must be > 0 and less then 65536") )
                
                .Then(x => x as TEntity);
        }

       public override ErrorOr<TEntity> InnerUpdate(TEntity entity)
        {
            this.Name=entity.Name;
            // DeviceType has a protected setter, so copying it here is how another instance can
            // change it; none of the copied values are validated.
            this.DeviceType=entity.DeviceType;
            this.Ip = entity.Ip;
            this.Port = entity.Port;

            return this
            .ToErrorOr()
            .Then(x => x as TEntity);
        }

    }
}
