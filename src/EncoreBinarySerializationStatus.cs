/*
 * Two status enums for binary serialization: one records how a serialize or deserialize attempt
 * ended, the other names which kind of therapy data object a payload holds.
 */
namespace Zentevik.Obtedex.TherapyDataContainers.PSTD
{
    public enum EncoreBinarySerializationStatus
    {
        Unknown,
        Success,
        Failure_Serializing,
        Failure_Deserializing,
        Failure_BadInputType,
        Failure_BadInputData
    }

    public enum EncoreBinarySerializedTypes
    {
        /// <summary>
        /// Invalid is member zero, so an unset value reads as Invalid.
        /// </summary>
        Invalid,
        SerializedPatientSummarizedTherapyData,
        SerializedSummarizedDay,
        SerializedSummarizedSession,
        SerializedHealthStats
    }
}
