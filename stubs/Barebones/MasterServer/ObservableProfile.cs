// Stand-in for Barebones.MasterServer.ObservableProfile (Barebones Master Server Framework): the
// properties of a profile by key. When a property is marked dirty the profile remembers it (for the
// master's updates) and raises PropertyUpdated.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Barebones.MasterServer
{
    public class ObservableProfile : IEnumerable<IObservableProperty>
    {
        private readonly Dictionary<short, IObservableProperty> properties = new Dictionary<short, IObservableProperty>();

        internal readonly HashSet<IObservableProperty> DirtyProperties = new HashSet<IObservableProperty>();

        public event Action<short, IObservableProperty> PropertyUpdated;

        public IObservableProperty GetProperty(short key)
        {
            IObservableProperty property;
            properties.TryGetValue(key, out property);
            return property;
        }

        public T GetProperty<T>(short key) where T : class, IObservableProperty
        {
            return GetProperty(key) as T;
        }

        public void Add(IObservableProperty property)
        {
            properties[property.Key] = property;
            property.OnDirty += OnPropertyDirty;
        }

        private void OnPropertyDirty(IObservableProperty property)
        {
            DirtyProperties.Add(property);
            if (PropertyUpdated != null)
            {
                PropertyUpdated(property.Key, property);
            }
        }

        public IEnumerator<IObservableProperty> GetEnumerator()
        {
            return properties.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
