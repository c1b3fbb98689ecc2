// A stand-in for the Composite UI Application Block's work items and object building, used here
// because the original library cannot be had; written from the calls in modules 006-009.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Practices.CompositeUI.Collections;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.SmartParts;
using Microsoft.Practices.ObjectBuilder;

namespace Microsoft.Practices.ObjectBuilder
{
    /// <summary>Marks the constructor used to build an object.</summary>
    [AttributeUsage(AttributeTargets.Constructor)]
    public class InjectionConstructorAttribute : Attribute { }

    /// <summary>The property or parameter gets a newly built object of its type.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
    public class CreateNewAttribute : Attribute { }
}

namespace Microsoft.Practices.CompositeUI
{
    /// <summary>The property or parameter gets the containing work item (when of a WorkItem type
    /// it is), else the first item of its type found in Items up to the root.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
    public class ServiceDependencyAttribute : Attribute { }

    public class ModuleInit
    {
        public virtual void Load() { }
    }

    /// <summary>Per work item values by name; a missing name reads as null.</summary>
    public class State
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public object this[string key]
        {
            get { lock (_values) return _values.TryGetValue(key, out var v) ? v : null; }
            set { lock (_values) _values[key] = value; }
        }
    }

    public class WorkItem : IDisposable
    {
        private EventBrokerService _broker;
        private bool _terminated;

        public WorkItem()
        {
            Items = new ManagedObjectCollection<object>(this, w => w.Items);
            WorkItems = new ManagedObjectCollection<WorkItem>(this, w => w.WorkItems);
            Workspaces = new ManagedObjectCollection<IWorkspace>(this, w => w.Workspaces);
        }

        public ManagedObjectCollection<object> Items { get; }
        public ManagedObjectCollection<WorkItem> WorkItems { get; }
        public ManagedObjectCollection<IWorkspace> Workspaces { get; }
        public State State { get; } = new State();
        public WorkItem Parent { get; private set; }
        public WorkItem RootWorkItem => Parent == null ? this : Parent.RootWorkItem;

        /// <summary>Raised first when the work item terminates.</summary>
        public event EventHandler Terminating;

        internal EventBrokerService Broker => Parent != null ? Parent.Broker : _broker ?? (_broker = new EventBrokerService());

        /// <summary>Builds the module in Items (id a new Guid), then calls its Load.</summary>
        public T LoadModule<T>() where T : ModuleInit
        {
            var module = Items.AddNew<T>();
            module.Load();
            return module;
        }

        /// <summary>Wires an existing object into this work item: a WorkItem becomes a child,
        /// [ServiceDependency]/[CreateNew] properties are set and its events join the broker.</summary>
        public void BuildUp(object item)
        {
            var child = item as WorkItem;
            if (child != null && child != this) child.Parent = this;
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (var p in item.GetType().GetProperties(all).Where(p => p.CanWrite))
            {
                if (Attribute.IsDefined(p, typeof(ServiceDependencyAttribute), true))
                    p.SetValue(item, Resolve(p.PropertyType));
                else if (Attribute.IsDefined(p, typeof(CreateNewAttribute), true))
                    p.SetValue(item, (child ?? this).Items.AddNew(p.PropertyType, null));
            }
            Broker.Register(item, this);
            child?.OnBuiltUp();
        }

        /// <summary>Called after a WorkItem added to a collection has been built up.</summary>
        protected virtual void OnBuiltUp() { }

        protected virtual void OnTerminating() => Terminating?.Invoke(this, EventArgs.Empty);

        /// <summary>Terminates the children, disposes the items, leaves the parent.</summary>
        public void Terminate()
        {
            if (_terminated) return;
            _terminated = true;
            OnTerminating();
            foreach (var child in Items.OfType<WorkItem>().Concat(WorkItems).Distinct().ToList())
                child.Terminate();
            foreach (var item in Items.ToList())
            {
                Items.Remove(item);
                (item as IDisposable)?.Dispose();
            }
            foreach (var w in Workspaces.ToList()) Workspaces.Remove(w);
            Broker.UnregisterHome(this);
            if (Parent != null)
            {
                Parent.Items.Remove(this);
                Parent.WorkItems.Remove(this);
            }
        }

        public void Dispose() => Terminate();

        internal object Create(Type type)
        {
            var ctors = type.GetConstructors();
            var ctor = ctors.FirstOrDefault(c => c.IsDefined(typeof(InjectionConstructorAttribute), true))
                ?? type.GetConstructor(Type.EmptyTypes) ?? ctors.Single();
            var args = ctor.GetParameters().Select(p => p.IsDefined(typeof(CreateNewAttribute), true)
                ? Items.AddNew(p.ParameterType, null) : Resolve(p.ParameterType)).ToArray();
            return ctor.Invoke(args);
        }

        private object Resolve(Type type)
        {
            if (type.IsInstanceOfType(this)) return this;
            for (var w = this; w != null; w = w.Parent)
            {
                var found = w.Items.FirstOrDefault(type.IsInstanceOfType);
                if (found != null) return found;
            }
            throw new InvalidOperationException("No service of type " + type.FullName + " in the work item.");
        }
    }
}
