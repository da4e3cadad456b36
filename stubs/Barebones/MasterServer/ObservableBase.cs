// Stand-in for Barebones.MasterServer.ObservableBase (Barebones Master Server Framework): the base of
// profile properties; MarkDirty raises OnDirty.
using System;

namespace Barebones.MasterServer
{
    public abstract class ObservableBase : IObservableProperty
    {
        protected ObservableBase(short key)
        {
            Key = key;
        }

        public short Key { get; private set; }

        public event Action<IObservableProperty> OnDirty;

        protected void MarkDirty()
        {
            if (OnDirty != null)
            {
                OnDirty(this);
            }
        }
    }
}
