/*
 * Lists the dialog kinds as a plain enum, so Info comes first and is the default value.
 */
namespace SyncManager.Global.Enums
{
    public enum DialogType
    {
        Info,
        Success,
        Error,
        Request, Request2,
        Dialog_Input_OK_Cancel,
        Dialog_Message_Accept_Cancel,
        AccentToNeutral,
        AccentToNeutralForeitem,
        Neutral,
        Destructive,
        DestructiveForeitem
    }
}
