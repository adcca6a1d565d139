/*
 * Read-only Amid and optional custom event name that PlayAd passes along for reporting.
 */
namespace Calrora
{
    public class Moment
    {
        public string Amid { get; }
        public string CustomEventName { get; }

        public Moment(string amid, string customEventName = null)
        {
            Amid = amid;
            CustomEventName = customEventName;
        }
    }
}
