/*
 * Holds the lower and upper polling duration bounds as static, non-readonly fields.
 */
namespace SyncManager.Global.Model
{
    public static class Constants
    {
        public static int POLLINGDURATION_MIN = 60;
        public static int POLLINGDURATION_MAX = 3600;
    }
}
