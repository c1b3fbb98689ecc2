using System;
using System.Threading.Tasks;

namespace Cyvira.Devices.Common.Events
{
    /// <summary>
    /// Event arguments carrying one value.
    /// </summary>
    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T data)
        {
            Data = data;
        }

        public T Data { get; private set; }
    }

    public static class EventHelper
    {
        /// <summary>
        /// Raises the event for each subscriber on its own task, without waiting for any of them.
        /// </summary>
        public static void BeginInvokeHandlerAsync<T>(this EventHandler<T> handler, object sender, T args)
        {
            if (handler == null)
                return;
            foreach (EventHandler<T> subscriber in handler.GetInvocationList())
                Task.Run(() => subscriber(sender, args));
        }

        public static void BeginInvokeHandlerAsync(this EventHandler handler, object sender, EventArgs args)
        {
            if (handler == null)
                return;
            foreach (EventHandler subscriber in handler.GetInvocationList())
                Task.Run(() => subscriber(sender, args));
        }

        /// <summary>
        /// Raises the event with the value wrapped in EventArgs, without waiting for the subscribers.
        /// </summary>
        public static void FireAsync<T>(EventHandler<EventArgs<T>> handler, object sender, T data)
        {
            BeginInvokeHandlerAsync(handler, sender, new EventArgs<T>(data));
        }
    }
}
