// Stand-in for DevExpress (DevExpress.Mvvm): service registry of a view model, searched locally and through the
// parent view models (ISupportParentViewModel / ISupportServices), then in ServiceContainer.Default.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DevExpress.Mvvm
{
    public enum ServiceSearchMode
    {
        PreferLocal,
        LocalOnly,
        PreferParents
    }

    public class ServiceNotFoundException : Exception
    {
        public ServiceNotFoundException() : base("The requested service is not found") { }
    }

    public interface IServiceContainer
    {
        void Clear();
        void RegisterService(object service, bool yieldToParent = false);
        void RegisterService(string key, object service, bool yieldToParent = false);
        void UnregisterService(object service);
        IEnumerable<object> GetServices(Type type, bool localOnly);
        object GetService(Type type, string key, ServiceSearchMode searchMode, out bool serviceHasKey);
        T GetService<T>(ServiceSearchMode searchMode = ServiceSearchMode.PreferLocal) where T : class;
        T GetService<T>(string key, ServiceSearchMode searchMode = ServiceSearchMode.PreferLocal) where T : class;
    }

    public class ServiceContainer : IServiceContainer
    {
        sealed class Entry
        {
            public string Key;
            public object Service;
            public bool YieldToParent;
        }

        static IServiceContainer defaultContainer = new ServiceContainer(null);
        public static IServiceContainer Default
        {
            get => defaultContainer;
            set => defaultContainer = value ?? new ServiceContainer(null);
        }

        readonly object owner;
        readonly List<Entry> entries = new List<Entry>();

        public ServiceContainer(object owner)
        {
            this.owner = owner;
        }

        IServiceContainer ParentContainer
        {
            get
            {
                var parent = (owner as ISupportParentViewModel)?.ParentViewModel as ISupportServices;
                if (parent != null && !ReferenceEquals(parent.ServiceContainer, this))
                    return parent.ServiceContainer;
                return null;
            }
        }

        public void Clear()
        {
            entries.Clear();
        }

        public void RegisterService(object service, bool yieldToParent = false)
        {
            RegisterService(null, service, yieldToParent);
        }

        public void RegisterService(string key, object service, bool yieldToParent = false)
        {
            if (service == null)
                throw new ArgumentNullException(nameof(service));
            entries.RemoveAll(e => ReferenceEquals(e.Service, service) || (key != null && e.Key == key));
            entries.Add(new Entry { Key = key, Service = service, YieldToParent = yieldToParent });
        }

        public void UnregisterService(object service)
        {
            entries.RemoveAll(e => ReferenceEquals(e.Service, service));
        }

        public IEnumerable<object> GetServices(Type type, bool localOnly)
        {
            var local = entries.Where(e => type.IsInstanceOfType(e.Service)).Select(e => e.Service);
            if (localOnly)
                return local.ToList();
            var parent = ParentContainer ?? (ReferenceEquals(this, Default) ? null : Default);
            return parent == null ? local.ToList() : local.Concat(parent.GetServices(type, false)).ToList();
        }

        public object GetService(Type type, string key, ServiceSearchMode searchMode, out bool serviceHasKey)
        {
            serviceHasKey = false;
            var found = FindLocal(type, key, out var yield);
            if (searchMode == ServiceSearchMode.LocalOnly)
            {
                serviceHasKey = found != null && key != null;
                return found;
            }
            var parent = ParentContainer ?? (ReferenceEquals(this, Default) ? null : Default);
            bool preferParent = searchMode == ServiceSearchMode.PreferParents || (found != null && yield);
            if (found != null && !preferParent)
            {
                serviceHasKey = key != null;
                return found;
            }
            var fromParent = parent?.GetService(type, key, searchMode == ServiceSearchMode.PreferParents ? ServiceSearchMode.PreferParents : ServiceSearchMode.PreferLocal, out serviceHasKey);
            if (fromParent != null)
                return fromParent;
            serviceHasKey = found != null && key != null;
            return found;
        }

        object FindLocal(Type type, string key, out bool yieldToParent)
        {
            yieldToParent = false;
            Entry match = key != null
                ? entries.LastOrDefault(e => e.Key == key && type.IsInstanceOfType(e.Service))
                : entries.LastOrDefault(e => e.Key == null && type.IsInstanceOfType(e.Service)) ?? entries.LastOrDefault(e => type.IsInstanceOfType(e.Service));
            if (match == null)
                return null;
            yieldToParent = match.YieldToParent;
            return match.Service;
        }

        public T GetService<T>(ServiceSearchMode searchMode = ServiceSearchMode.PreferLocal) where T : class
        {
            return (T)GetService(typeof(T), null, searchMode, out _);
        }

        public T GetService<T>(string key, ServiceSearchMode searchMode = ServiceSearchMode.PreferLocal) where T : class
        {
            return (T)GetService(typeof(T), key, searchMode, out _);
        }
    }
}
