// Stand-in for the host framework's dynamic data store, written from its callers here.
// Objects are kept in memory for the life of the process.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace EPiServer.Data
{
    public class Identity
    {
        public Identity(Guid externalId)
        {
            ExternalId = externalId;
        }

        public Guid ExternalId { get; private set; }

        public static Identity NewIdentity()
        {
            return new Identity(Guid.NewGuid());
        }

        public override bool Equals(object obj)
        {
            var other = obj as Identity;
            return other != null && other.ExternalId == ExternalId;
        }

        public override int GetHashCode()
        {
            return ExternalId.GetHashCode();
        }

        public override string ToString()
        {
            return ExternalId.ToString();
        }
    }
}

namespace EPiServer.Data.Dynamic
{
    public interface IDynamicData
    {
        Identity Id { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class EPiServerDataStoreAttribute : Attribute
    {
        public bool AutomaticallyCreateStore { get; set; }

        public bool AutomaticallyRemapStore { get; set; }
    }

    public class DynamicDataStoreFactory
    {
        private readonly Dictionary<Type, DynamicDataStore> _stores = new Dictionary<Type, DynamicDataStore>();

        public static DynamicDataStoreFactory Instance { get; } = new DynamicDataStoreFactory();

        public DynamicDataStore GetStore(Type type)
        {
            lock (_stores)
            {
                DynamicDataStore store;
                if (!_stores.TryGetValue(type, out store))
                {
                    _stores[type] = store = new DynamicDataStore();
                }
                return store;
            }
        }
    }

    public class DynamicDataStore
    {
        private static readonly MethodInfo Clone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        private readonly Dictionary<Identity, object> _items = new Dictionary<Identity, object>();

        /// <summary>Stores a copy; a new object gets an Identity, one that has it replaces the stored one.</summary>
        public Identity Save(object value)
        {
            var data = (IDynamicData)value;
            if (data.Id == null)
            {
                data.Id = Identity.NewIdentity();
            }
            lock (_items)
            {
                // The stored copy is shallow: reference-type members still point at the saved
                // object's instances. A store that reads from its database would give fully
                // separate objects.
                _items[data.Id] = Clone.Invoke(value, null);
            }
            return data.Id;
        }

        /// <summary>Returns copies, as a store that loads from its database would.</summary>
        public IEnumerable<T> LoadAll<T>()
        {
            lock (_items)
            {
                return _items.Values.Select(v => (T)Clone.Invoke(v, null)).ToList();
            }
        }

        public void Delete(Identity id)
        {
            lock (_items)
            {
                _items.Remove(id);
            }
        }
    }
}
