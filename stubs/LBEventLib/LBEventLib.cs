// Stands in for the legacy-store event COM library (LBEventLib): the progress event that the
// legacy-store services send (a description id, and how much of the total is done).
namespace LBEventLib
{
    public interface ILBProgressEvent
    {
        int DescriptionID { get; }
        int Done { get; }
        int Total { get; }
    }

    public class LBProgressEventClass : ILBProgressEvent
    {
        public LBProgressEventClass(int descriptionId, int done, int total)
        {
            DescriptionID = descriptionId;
            Done = done;
            Total = total;
        }

        public int DescriptionID { get; private set; }
        public int Done { get; private set; }
        public int Total { get; private set; }
    }
}
