/*
 * Holds Dropbox account information split into a personal and a business entry, each with a path,
 * a numeric host, a team flag and a subscription type; both entry classes have identical fields.
 */
namespace SyncManager.Global.Model
{
    public class DropBoxInfo
    {
        public personal Personal { get; set; }
        public business Business { get; set; }
    }
    public class personal
    {
        public string path { get; set; }
        public long host { get; set; }
        public bool is_team { get; set; }
        public string subscription_type { get; set; }
    }
    public class business
    {
        public string path { get; set; }
        public long host { get; set; }
        public bool is_team { get; set; }
        public string subscription_type { get; set; }
    }
}
