/*
 * Three message severity levels, numbered 0 to 2 from Information to Error.
 */
namespace NationalInstruments.Internal.Uixml
{
    public enum MessageSeverity
    {
        Information = 0,
        Warning = 1,
        Error = 2
    }
}
