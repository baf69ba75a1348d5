/*
 * Two three-valued enums; On is 0 in ApplyType but 1 in ExportType.
 */
namespace RallaTro.Desktop.classes
{
    public enum ApplyType
    {
        On,
        Off,
        Hide
    }

    public enum ExportType
    {
        Off,
        On,
        NotSpecified
    }
}
