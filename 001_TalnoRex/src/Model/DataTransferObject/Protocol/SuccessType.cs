/*
 * What a successful operation handled: a file, a folder, or how the copy was made.
 */
namespace TalnoRex.Model.DataTransferObject.Protocol
{
    public enum SuccessType
    {
        ChuckWise,
        Copied,
        ShadowCopied,
        Folder,
        File
    }
}
