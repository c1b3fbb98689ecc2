/*
 * Lists device families as an enum whose members each carry a DeviceFamilyDescriptionAttrubute
 * pairing a MeasurementType with a ProductFamily. Base families use 0 or multiples of 0x1000.
 * Variant families use negative values: -1 to -16 once each, plus -100 to -106 for the EP group.
 * Every member therefore has a distinct value.
 */
namespace Cyvira.Devices
{
    /// <summary>
    /// P is 0, so default(DeviceFamily) or an unassigned field of this type reads as P.
    /// </summary>
    public enum DeviceFamily
    {
        // EPC Series Pressure Controller - Pressure Group                  
        [DeviceFamilyDescriptionAttrubute(MeasurementType.Pressure, ProductFamily.P)]
        EP = -100,

        /// <summary>
        /// The controller members of the EP group use ProductFamily.PC, while EP and EPB are
        /// grouped under P.
        /// </summary>
        [DeviceFamilyDescriptionAttrubute(MeasurementType.Pressure, ProductFamily.PC)]
        EPC = -101,

        [DeviceFamilyDescriptionAttrubute(MeasurementType.Pressure, ProductFamily.PC)]
        EPCP = -102,

        [DeviceFamilyDescriptionAttrubute(MeasurementType.Pressure, ProductFamily.PC)]
        EPCD = -103,

        [DeviceFamilyDescriptionAttrubute(MeasurementType.Pressure, ProductFamily.P)]
        EPB = -104,

        [DeviceFamilyDescriptionAttrubute(MeasurementType.Pressure, ProductFamily.PC)]
        EPCR = -105,

        [DeviceFamilyDescriptionAttrubute(MeasurementType.Pressure, ProductFamily.PC)]
        EPCRAS = -106,

        // P Series Pressure Meter
        [DeviceFamilyDescriptionAttrubute(MeasurementType.Pressure, ProductFamily.P)]
        P = 0,

        // PC Series Pressure Controller                     
        [DeviceFamilyDescriptionAttrubute(MeasurementType.Pressure, ProductFamily.PC)]
        PC = 0x1000,

        /// <summary>
        /// Negative variant values are not in family order; the attribute, not the number, ties
        /// each variant to its measurement type and product family.
        /// </summary>
        [DeviceFamilyDescriptionAttrubute(MeasurementType.Pressure, ProductFamily.PC)]
        PCP = -16,

        [DeviceFamilyDescriptionAttrubute(MeasurementType.Pressure, ProductFamily.PC)]
        PCD = -11,

        // PB Series High Pressure Meter
        [DeviceFamilyDescriptionAttrubute(MeasurementType.Pressure, ProductFamily.P)]
        PB = 0xA000,

        // PCR Series Pressure Controller - Used for both Low & High Pressure                     
        [DeviceFamilyDescriptionAttrubute(MeasurementType.Pressure, ProductFamily.PC)]
        PCR = 0xB000,

        [DeviceFamilyDescriptionAttrubute(MeasurementType.Pressure, ProductFamily.PC)]
        PCRAS = -5,

        // M Series Mass Flow Meter
        [DeviceFamilyDescriptionAttrubute(MeasurementType.MassFlow, ProductFamily.M)]
        M = 0x6000,

        [DeviceFamilyDescriptionAttrubute(MeasurementType.MassFlow, ProductFamily.M)]
        MW = -14,

        // MC Series Mass Flow Controller                     
        [DeviceFamilyDescriptionAttrubute(MeasurementType.MassFlow, ProductFamily.MC)]
        MC = 0x7000,

        /// <summary>
        /// MCE, MCP, MCH, MCS, MCRS, MCV, MCW and MCRW all use ProductFamily.MC.
        /// </summary>
        [DeviceFamilyDescriptionAttrubute(MeasurementType.MassFlow, ProductFamily.MC)]
        MCE = -10,

        // MEGA M Series Mass Flow Meter
        [DeviceFamilyDescriptionAttrubute(MeasurementType.MassFlow, ProductFamily.M)]
        MB = 0xC000,

        /// <summary>
        /// MS, like MW and MWB, is a mass-flow variant grouped under the M meter family.
        /// </summary>
        [DeviceFamilyDescriptionAttrubute(MeasurementType.MassFlow, ProductFamily.M)]
        MS = -1,

        [DeviceFamilyDescriptionAttrubute(MeasurementType.MassFlow, ProductFamily.M)]
        MWB = -15,

        // MEGA MC Series Mass Flow Controller                     
        [DeviceFamilyDescriptionAttrubute(MeasurementType.MassFlow, ProductFamily.MC)]
        MCR = 0xD000,

        [DeviceFamilyDescriptionAttrubute(MeasurementType.MassFlow, ProductFamily.MC)]
        MCP = -8,

        [DeviceFamilyDescriptionAttrubute(MeasurementType.MassFlow, ProductFamily.MC)]
        MCH = -9,

        [DeviceFamilyDescriptionAttrubute(MeasurementType.MassFlow, ProductFamily.MC)]
        MCS = -2,

        [DeviceFamilyDescriptionAttrubute(MeasurementType.MassFlow, ProductFamily.MC)]
        MCRS = -3,

        /// <summary>
        /// MLD sits among the MC variants, but its attribute places it in ProductFamily.M.
        /// </summary>
        [DeviceFamilyDescriptionAttrubute(MeasurementType.MassFlow, ProductFamily.M)]
        MLD = -7,

        [DeviceFamilyDescriptionAttrubute(MeasurementType.MassFlow, ProductFamily.MC)]
        MCV = -6,

        [DeviceFamilyDescriptionAttrubute(MeasurementType.MassFlow, ProductFamily.MC)]
        MCW = -12,

        [DeviceFamilyDescriptionAttrubute(MeasurementType.MassFlow, ProductFamily.MC)]
        MCRW = -13,

        // L Series Volumentric Flow Meter                     
        [DeviceFamilyDescriptionAttrubute(MeasurementType.VolumetricFlow, ProductFamily.L)]
        L = 32768,

        // LC Series Volumentric Flow Controller
        [DeviceFamilyDescriptionAttrubute(MeasurementType.VolumetricFlow, ProductFamily.LC)]
        LC = 0x9000,

        /// <summary>
        /// LS maps to ProductFamily.L. L above is written in decimal; 32768 equals 0x8000, the step
        /// between MC at 0x7000 and LC at 0x9000.
        /// </summary>
        [DeviceFamilyDescriptionAttrubute(MeasurementType.VolumetricFlow, ProductFamily.L)]
        LS = -4,

        // L Series Volumetric Flow Meter - Large Flow (High Flow)
        [DeviceFamilyDescriptionAttrubute(MeasurementType.VolumetricFlow, ProductFamily.L)]
        LB = 0xE000,

        // LCR Series Volumetric Flow Controller - Large Flow (High Flow)
        [DeviceFamilyDescriptionAttrubute(MeasurementType.VolumetricFlow, ProductFamily.LC)]
        LCR = 0xF000,

        // V Series Velocity Meter                                         
        [DeviceFamilyDescriptionAttrubute(MeasurementType.VolumetricFlow, ProductFamily.V)]
        V = 0x4000,

        // VC Series Velocity Controller                     
        [DeviceFamilyDescriptionAttrubute(MeasurementType.VolumetricFlow, ProductFamily.VC)]
        VC = 0x5000
    }
}
