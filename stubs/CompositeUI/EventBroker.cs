// A stand-in for the Composite UI Application Block's event broker, used here because the
// original library cannot be had; written from the calls in modules 006-009.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

namespace Microsoft.Practices.CompositeUI.EventBroker
{
    public enum PublicationScope { Global, WorkItem, Descendants }

    public enum ThreadOption { Publisher, UserInterface, Background }

    /// <summary>Raising the event calls the subscriptions of the same topic within the scope.</summary>
    [AttributeUsage(AttributeTargets.Event)]
    public class EventPublicationAttribute : Attribute
    {
        public EventPublicationAttribute(string topic, PublicationScope scope = PublicationScope.Global)
        {
            Topic = topic;
            Scope = scope;
        }

        public string Topic { get; }
        public PublicationScope Scope { get; }
    }

    /// <summary>A method (object sender, TArgs e) called when the topic is published.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class EventSubscriptionAttribute : Attribute
    {
        public EventSubscriptionAttribute(string topic, ThreadOption thread = ThreadOption.Publisher)
        {
            Topic = topic;
            Thread = thread;
        }

        public string Topic { get; }
        public ThreadOption Thread { get; }
    }

    /// <summary>One per root work item: the publications and subscriptions of all built objects.</summary>
    internal class EventBrokerService
    {
        private const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private static readonly MethodInfo RaiseMethod = typeof(Publication).GetMethod(nameof(Publication.Raise));
        private readonly List<Publication> _publications = new List<Publication>();
        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        private class Publication
        {
            public object Source; public EventInfo Event; public Delegate Handler; public string Topic;
            public PublicationScope Scope; public WorkItem Home; public EventBrokerService Broker;
            public void Raise(object sender, EventArgs e) => Broker.Fire(this, sender, e);
        }

        private class Subscription
        {
            public object Target; public MethodInfo Method; public string Topic; public ThreadOption Thread;
            public SynchronizationContext Ui; public WorkItem Home;
        }

        public void Register(object item, WorkItem home)
        {
            foreach (var ev in item.GetType().GetEvents(All))
            {
                var a = (EventPublicationAttribute)Attribute.GetCustomAttribute(ev, typeof(EventPublicationAttribute), true);
                if (a == null) continue;
                var p = new Publication { Source = item, Event = ev, Topic = a.Topic, Scope = a.Scope, Home = home, Broker = this };
                p.Handler = Delegate.CreateDelegate(ev.EventHandlerType, p, RaiseMethod);
                ev.GetAddMethod(true).Invoke(item, new object[] { p.Handler });
                lock (_publications) _publications.Add(p);
            }
            foreach (var m in item.GetType().GetMethods(All))
            {
                var a = (EventSubscriptionAttribute)Attribute.GetCustomAttribute(m, typeof(EventSubscriptionAttribute), true);
                if (a == null) continue;
                lock (_subscriptions)
                    _subscriptions.Add(new Subscription
                    {
                        Target = item, Method = m, Topic = a.Topic, Thread = a.Thread, Home = home,
                        Ui = SynchronizationContext.Current as WindowsFormsSynchronizationContext,
                    });
            }
        }

        public void UnregisterObject(object item) => Unregister(p => p.Source == item, s => s.Target == item);

        public void UnregisterHome(WorkItem home) => Unregister(p => p.Home == home, s => s.Home == home);

        private void Unregister(Func<Publication, bool> pub, Func<Subscription, bool> sub)
        {
            List<Publication> gone;
            lock (_publications)
            {
                gone = _publications.Where(pub).ToList();
                _publications.RemoveAll(p => pub(p));
            }
            foreach (var p in gone) p.Event.GetRemoveMethod(true).Invoke(p.Source, new object[] { p.Handler });
            lock (_subscriptions) _subscriptions.RemoveAll(s => sub(s));
        }

        private void Fire(Publication p, object sender, EventArgs e)
        {
            List<Subscription> targets;
            lock (_subscriptions) targets = _subscriptions.Where(s => s.Topic == p.Topic && InScope(p, s.Home)).ToList();
            var args = new object[] { sender, e };
            foreach (var s in targets)
            {
                if (s.Thread == ThreadOption.Background)
                    ThreadPool.QueueUserWorkItem(_ => Call(s, args));
                else if (s.Thread == ThreadOption.UserInterface && s.Ui != null && SynchronizationContext.Current != s.Ui)
                    s.Ui.Post(_ => Call(s, args), null);
                else
                    Call(s, args);
            }
        }

        private static bool InScope(Publication p, WorkItem home)
        {
            if (p.Scope == PublicationScope.Global) return true;
            if (p.Scope == PublicationScope.WorkItem) return home == p.Home;
            for (var w = home; w != null; w = w.Parent)
                if (w == p.Home) return true;
            return false;
        }

        /// <summary>
        /// A handler's exception is rethrown as is, so later subscribers of a synchronous publish
        /// are not called. CAB's broker instead calls every subscriber and then throws an
        /// EventTopicException that holds the failures.
        /// </summary>
        private static void Call(Subscription s, object[] args)
        {
            try { s.Method.Invoke(s.Target, args); }
            catch (TargetInvocationException x) { ExceptionDispatchInfo.Capture(x.InnerException).Throw(); }
        }
    }
}
