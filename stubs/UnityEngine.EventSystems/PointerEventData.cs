// Stand-in for UnityEngine.EventSystems' event data classes (Unity UI package): the example program
// fills a PointerEventData and hands it to the handlers.
namespace UnityEngine.EventSystems
{
    public abstract class AbstractEventData
    {
    }

    public class BaseEventData : AbstractEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Vector2 delta { get; set; }
    }
}
