/*
 * Carries a device's name, address, port and kind to the application layer, mirroring the entity;
 * the new() constraint lets generic code construct any derived DTO.
 */
using System;
using Valnotia.CleanCore.Application.Dtos;
using Valnotia.Net.Framework.Enums;

namespace Valnotia.Net.Devices.Domain.Dtos
{
    public abstract class DeviceDto<TDto> : EntityDto<string, TDto> where TDto : DeviceDto<TDto>, new()
    {
    
         

            public string Name { get; set; }

            public string Ip { get; set; }

            public Int32 Port { get; set; }
            public DeviceType DeviceType { get; set; }
        

    }
}
