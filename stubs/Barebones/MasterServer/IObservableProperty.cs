// Stand-in for Barebones.MasterServer.IObservableProperty (Barebones Master Server Framework): a
// profile property with a numeric key that reports when its value changes.
using System;

namespace Barebones.MasterServer
{
    public interface IObservableProperty
    {
        short Key { get; }
        event Action<IObservableProperty> OnDirty;
    }
}
