/*
 * Describes a payment terminal for transfer. It adds the extra ports, terminal type, optional
 * manufacturer, supported payment and channel types, and a default flag to the common device
 * fields. PosMapper fills it from a Pos and builds a Pos from it.
 */
using Valnotia.Net.Devices.Domain.Dtos;
using Valnotia.Net.Framework.Enums;
using Valnotia.Net.Pay.Drivers.Base.Enums;
using Valnotia.Net.Pay.Domain.Entities;

namespace Valnotia.Net.Pay.Application.Dtos;

/// <summary>
/// SupportedPayments and SupportedChannels start as null despite being non-nullable. Projection
/// through PosMapper always replaces them with lists, empty if the record had none. A null
/// Manufacturer is sent as MagicSoft when a Pos is built.
/// </summary>
public class PosDto : DeviceDto<PosDto>
{
    /// <summary>
    /// Gets or sets the pre auth port used for the POS.
    /// </summary>
    public int? PreAuthPort { get; set; }

    /// <summary>
    /// Gets or sets the BPE port used for the POS.
    /// </summary>
    public int? BpePort { get; set; }

    /// <summary>
    /// Gets or sets the ALT port used for the POS.
    /// </summary>
    public int? AltPort { get; set; }

    /// <summary>
    /// Gets or sets the Quataren port used for the POS.
    /// </summary>
    public int? QuatarenPort { get; set; }

    /// <summary>
    /// Gets or sets the pos type of the POS.
    /// </summary>
    public PosType Type { get; set; }

    /// <summary>
    /// Gets or sets the manufacturer used for the POS.
    /// </summary>
    public Manufacturer? Manufacturer { get; set; }

    /// <summary>
    /// Gets or sets the supported payment types of the POS.
    /// </summary>
    public List<PosPaymentType> SupportedPayments { get; set; } = null!;

    /// <summary>
    /// Gets or sets the supported channel types of the POS.
    /// </summary>
    public List<AltPaymentChannelType> SupportedChannels { get; set; } = null!;

    /// <summary>
    /// Gets or sets a value indicating whether this POS is the default one for the mapped device.
    /// </summary>
    public bool IsDefault { get; set; }
}
