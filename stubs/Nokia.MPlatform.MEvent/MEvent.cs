// Stand-in for the outside COM type libraries Nokia.MPlatform.MEvent and Nokia.MPlatform.MSyncMLServer:
// the event interfaces the interop parts implement or name in their base lists.
namespace Nokia.MPlatform.MEvent
{
    public interface IMEventListener
    {
        void OnEvent(object @event);
    }

    public interface IMEventControl
    {
    }
}

namespace Nokia.MPlatform.MSyncMLServer
{
    public interface IMSyncMLData
    {
    }

    public interface IMSyncMLEvents
    {
    }
}
