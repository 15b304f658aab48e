/*
 * Converts between stored Pos terminal records and PosDto transfer objects in both directions.
 * Building passes the dto's values to the Pos constructor and then sets RowVersion. Projecting
 * copies the record's ports, capabilities, audit fields and row version into a new dto.
 */
using Valnotia.Net.Pay.Application.Dtos;
using Valnotia.Net.Pay.Domain.Entities;
using Valnotia.CleanCore.Application.Dtos;
using ProjectR;
using ProjectR.Attributes;

namespace Valnotia.Net.Pay.Application.Mappers;

[GeneratorExclude]
public class PosMapper : Mapper<Pos, PosDto>
{
    public override Pos BuildGenerated(PosDto dto)
    {
        // A missing Manufacturer becomes MagicSoft, so a built Pos always has a manufacturer. The
        // dto's Type goes to the constructor's Type argument, while projection reads it back from
        // PosType.
        var entity = new Pos(
            Id: dto.Id,
            Type: dto.Type,
            Manufacturer: dto.Manufacturer ?? Valnotia.Net.Framework.Enums.Manufacturer.MagicSoft,
            Name: dto.Name,
            Ip: dto.Ip,
            Port: dto.Port,
            PreAuthPort: dto.PreAuthPort,
            BpePort: dto.BpePort,
            AltPort: dto.AltPort,
            QuatarenPort: dto.QuatarenPort,
            SupportedPayments: dto.SupportedPayments,
            SupportedChannels: dto.SupportedChannels,
            IsDefault: dto.IsDefault);
        // RowVersion is not a constructor argument, so it is set afterwards; without this a record
        // built from a dto would lose the dto's row version.
        entity.RowVersion = dto.RowVersion;
        return entity;
    }

    public override PosDto ProjectGenerated(Pos source)
    {
        // Null SupportedChannels or SupportedPayments become empty lists, so a projected dto never
        // carries null lists. The audit fields are only copied outwards; building ignores them.
        return new PosDto
        {
            Id = source.Id,
            Type = source.PosType,
            Manufacturer = source.Manufacturer,
            Name = source.Name,
            Ip = source.Ip,
            IsDefault = source.IsDefault,
            Port = source.Port,
            PreAuthPort = source.PreAuthPort,
            BpePort = source.BpePort,
            AltPort = source.AltPort,
            QuatarenPort = source.QuatarenPort,
            SupportedChannels = source.SupportedChannels ?? new(),
            SupportedPayments = source.SupportedPayments ?? new(),
            CreatedAt = source.CreatedAt,
            CreatedBy = source.CreatedBy,
            LastModifiedAt = source.LastModifiedAt,
            LastModifiedBy = source.LastModifiedBy,
            DeletedAt = source.DeletedAt,
            DeletedBy = source.DeletedBy,
            RowVersion = source.RowVersion,
        };
    }
}
