/*
 * Holds the program's shared collections in one static instance: each list is created once and
 * cannot be replaced, so modules add and remove items in place, and only DeviceFactory can be set.
 */
using System.Collections.Generic;
using Cyvira.Devices;
using FlowVision.Infrastructure.Interface.ViewItems;

namespace FlowVision.Infrastructure.Interface
{
    /// <summary>
    /// The program's one set of view items, shared by every module.
    /// </summary>
    public class ViewItemFactory
    {
        public static ViewItemFactory Factory { get; } = new ViewItemFactory();

        public List<Chart> Charts { get; } = new List<Chart>();

        public List<LogWrapper> Logs { get; } = new List<LogWrapper>();

        public List<Script> Scripts { get; } = new List<Script>();

        public List<Terminal> Terminals { get; } = new List<Terminal>();

        public List<DeviceWrapper> Devices { get; } = new List<DeviceWrapper>();

        public DeviceFactory DeviceFactory { get; set; }
    }
}
