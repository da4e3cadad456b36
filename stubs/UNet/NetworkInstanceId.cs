// Stand-in for UnityEngine.Networking.NetworkInstanceId (Unity UNet): the number the server gives a networked object.
namespace UnityEngine.Networking
{
    public struct NetworkInstanceId
    {
        private readonly uint m_Value;

        public NetworkInstanceId(uint value)
        {
            m_Value = value;
        }

        public uint Value
        {
            get { return m_Value; }
        }

        public override string ToString()
        {
            return m_Value.ToString();
        }
    }
}
