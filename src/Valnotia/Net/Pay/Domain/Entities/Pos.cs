/*
 * Card-terminal device entity with its extra ports, type, manufacturer and supported payments and
 * channels. IsDefault is the only member of its own marked query-safe. InnerUpdate overwrites
 * every configurable field from another instance and then adjusts some ports for one terminal
 * kind.
 */
using ErrorOr;
using Valnotia.CleanCore.Domain.Attributes;
using Valnotia.CleanCore.Domain.Common;
using Valnotia.Net.Devices.Domain.Entities;
using Valnotia.Net.Framework.Enums;
using Valnotia.Net.Pay.Drivers.Base.Enums;

namespace Valnotia.Net.Pay.Domain.Entities;

[QuerySafe]
public partial class Pos : Device<Pos>
{
    /// <summary>
    /// Generates a new Ulid as the id and passes empty strings and 40001 to the other constructor.
    /// It then starts both supported lists empty, so neither is null.
    /// </summary>
    public Pos(PosType posType, Manufacturer manufacturer) : this(Ulid.NewUlid().ToString(), posType, manufacturer, "", "", 40001)
    {
        SupportedChannels = [];
        SupportedPayments = [];
    }

    public int PreAuthPort { get; set; }
    public int BpePort { get; set; }
    public int AltPort { get; set; }
    public int QuatarenPort { get; set; }
    public PosType PosType { get; set; }
    public Manufacturer Manufacturer { get; set; }
    public List<PosPaymentType> SupportedPayments { get; set; }
    public List<AltPaymentChannelType> SupportedChannels { get; set; }
    
    [QuerySafe]
    public bool IsDefault { get; set; }

    /// <summary>
    /// The lists are assigned by reference, so this Pos and the source entity share the same list
    /// objects afterwards. The port adjustments run after copying, so they apply to the incoming
    /// values.
    /// </summary>
    public override ErrorOr<Pos> InnerUpdate(Pos entity)
    {
        this.Name = entity.Name;
        this.PosType = entity.PosType;
        this.Ip = entity.Ip;
        this.Port = entity.Port;
        this.Manufacturer = entity.Manufacturer;
        this.PreAuthPort = entity.PreAuthPort;
        this.BpePort = entity.BpePort;
        this.AltPort = entity.AltPort;
        this.QuatarenPort = entity.QuatarenPort;
        this.SupportedPayments = entity.SupportedPayments;
        this.SupportedChannels = entity.SupportedChannels;
        this.IsDefault = entity.IsDefault;

        // For an Argentea (Satchel) terminal with Unknown manufacturer, an AltPort or BpePort still
        // at 40001 becomes 2571. Each port is checked on its own, and any other value is kept.
        if (this.PosType == PosType.Argentea &&
            this.Manufacturer == Manufacturer.Unknown &&
            this.AltPort == 40001)
        {
            this.AltPort = 2571;
        }
        
        if (this.PosType == PosType.Argentea &&
            this.Manufacturer == Manufacturer.Unknown &&
            this.BpePort == 40001)
        {
            this.BpePort = 2571;
        }

        
        return this;
    }
}
