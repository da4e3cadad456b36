// Stand-in for Barebones.MasterServer.ObservableString (Barebones Master Server Framework): a string
// property; Set changes the value and marks the property dirty.
namespace Barebones.MasterServer
{
    public class ObservableString : ObservableBase
    {
        private string value;

        public ObservableString(short key, string defaultVal = "") : base(key)
        {
            value = defaultVal;
        }

        public string Value
        {
            get { return value; }
        }

        public void Set(string value)
        {
            this.value = value;
            MarkDirty();
        }
    }
}
