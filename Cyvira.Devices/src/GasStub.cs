/*
 * Enumerates gas categories with consecutive values from 0 to 14, each with a Description
 * attribute holding its display text. Recent is 0 and therefore the default value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Cyvira.Devices
{
    [Serializable]
    public enum GasStub
    {
        /// <summary>
        /// Description text differs from the member name where spaces or hyphens are needed, as in
        /// "Pure Non-Corrosive".
        /// </summary>
        [Description("Recent")]
        Recent = 0,
        [Description("Standard")]
        Standard = 1,
        [Description("Factory Custom")]
        FactoryCustom = 2,
        [Description("Composer User Mixes")]
        ComposerUserMixes = 3,
        [Description("Bioreactor")]
        Bioreactor = 4,
        [Description("Breathing")]
        Breathing = 5,
        [Description("Chromatography")]
        Chromatography = 6,
        [Description("Fuel")]
        Fuel = 7,
        [Description("Laser")]
        Laser = 8,
        [Description("O2 Concentrator")]
        O2Concentrator = 9,
        [Description("Pure Corrosive")]
        PureCorrosive = 10,
        [Description("Pure Non-Corrosive")]
        PureNonCorrosive = 11,
        [Description("Refrigerant")]
        Refrigerant = 12,
        [Description("Stack")]
        Stack = 13,
        [Description("Welding")]
        Welding = 14,
    }
}
