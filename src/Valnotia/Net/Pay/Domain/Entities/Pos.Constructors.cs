/*
 * Constructors of the card-terminal entity: the one LiteDB uses before it fills the stored fields,
 * the basic one, and the full one the mapper builds a record from. A port left null gets 40001.
 */
using Valnotia.Net.Framework.Enums;
using Valnotia.Net.Pay.Drivers.Base.Enums;

namespace Valnotia.Net.Pay.Domain.Entities;

public partial class Pos
{
    public Pos()
    {
    }

    public Pos(string id, PosType posType, Manufacturer manufacturer, string name, string ip, int port)
    {
        Id = id;
        PosType = posType;
        Manufacturer = manufacturer;
        Name = name;
        Ip = ip;
        Port = port;
        DeviceType = DeviceType.Pos;
    }

    public Pos(string Id, PosType Type, Manufacturer Manufacturer, string Name, string Ip, int Port,
        int? PreAuthPort, int? BpePort, int? AltPort, int? QuatarenPort,
        List<PosPaymentType> SupportedPayments, List<AltPaymentChannelType> SupportedChannels, bool IsDefault)
        : this(Id, Type, Manufacturer, Name, Ip, Port)
    {
        this.PreAuthPort = PreAuthPort ?? 40001;
        this.BpePort = BpePort ?? 40001;
        this.AltPort = AltPort ?? 40001;
        this.QuatarenPort = QuatarenPort ?? 40001;
        this.SupportedPayments = SupportedPayments ?? [];
        this.SupportedChannels = SupportedChannels ?? [];
        this.IsDefault = IsDefault;
    }
}
