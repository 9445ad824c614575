/*
 * Defines a result status enum and a BC subtype enum.
 */
namespace eventDecoderApp
{
    public enum EDStatus
    {
        Success,
        InvalidParameter,
        Error,
        Quit
    }

    public enum BCSubType {
        /// <summary>
        /// Zero, so a default BCSubType value reads as Unknown.
        /// </summary>
        Unknown = 0,
        BCField = 1,
        BCComponent = 2
    };

}
