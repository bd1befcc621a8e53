/*
 * Public entry points that turn the four top-level record types into a tagged byte buffer and
 * back, reporting the outcome as EncoreBinarySerializationStatus rather than throwing. Each
 * Serialize overload checks its input for null and passes a type tag to
 * SerializeBinaryMappedObject, which writes the object through a UTF-16 BinaryWriter into memory.
 * Each DeSerialize method reads only SerializedData, and the target type is fixed by which method
 * is called. Exceptions in either direction are logged and turned into failure statuses.
 */
using System;
using System.IO;
using System.Text;
using Encore.Logger;

namespace Zentevik.Obtedex.TherapyDataContainers.PSTD
{
    public static class EncoreBinarySerializer
    {
        public static EncoreBinarySerializationStatus Serialize(PatientSummarizedTherapyData pstd, out ImEncoreBinarySerialized versionedType)
        {
            // A null input returns Failure_BadInputData with a null out value and writes no log
            // entry.
            if (null == pstd)
            {
                versionedType = null;
                return EncoreBinarySerializationStatus.Failure_BadInputData;
            }
            return SerializeBinaryMappedObject<PatientSummarizedTherapyData>(pstd, EncoreBinarySerializedTypes.SerializedPatientSummarizedTherapyData, out versionedType);
        }
        
        public static EncoreBinarySerializationStatus Serialize(SummarizedDay summarizedDay, out ImEncoreBinarySerialized versionedType)
        {
            if (null == summarizedDay)
            {
                versionedType = null;
                return EncoreBinarySerializationStatus.Failure_BadInputData;
            }
            return SerializeBinaryMappedObject<SummarizedDay>(summarizedDay, EncoreBinarySerializedTypes.SerializedSummarizedDay, out versionedType);
        }
        
        public static EncoreBinarySerializationStatus Serialize(SummarizedSession summarizedSession, out ImEncoreBinarySerialized versionedType)
        {
            if (null == summarizedSession)
            {
                versionedType = null;
                return EncoreBinarySerializationStatus.Failure_BadInputData;
            }
            return SerializeBinaryMappedObject<SummarizedSession>(summarizedSession, EncoreBinarySerializedTypes.SerializedSummarizedSession, out versionedType);
        }

        public static EncoreBinarySerializationStatus Serialize(HealthStats healthStats, out ImEncoreBinarySerialized versionedType)
        {
            if (null == healthStats)
            {
                versionedType = null;
                return EncoreBinarySerializationStatus.Failure_BadInputData;
            }
            return SerializeBinaryMappedObject<HealthStats>(healthStats, EncoreBinarySerializedTypes.SerializedHealthStats, out versionedType);
        }

        public static EncoreBinarySerializationStatus DeSerializePSTD(ImEncoreBinarySerialized encoreVersioned, out PatientSummarizedTherapyData pstd)
        {
            // VersionedType is not compared with the requested type, so the caller must choose the
            // method that matches the buffer.
            return DeserializeBinaryMappedObject<PatientSummarizedTherapyData>(encoreVersioned.SerializedData, out pstd);
        }
        
        public static EncoreBinarySerializationStatus DeSerializeDaySummarization(ImEncoreBinarySerialized encoreVersioned, out SummarizedDay summarizedDay)
        {
            return DeserializeBinaryMappedObject<SummarizedDay>(encoreVersioned.SerializedData, out summarizedDay);
        }
        
        public static EncoreBinarySerializationStatus DeSerializeSessionSummarization(ImEncoreBinarySerialized encoreVersioned, out SummarizedSession summarizedSession)
        {
            return DeserializeBinaryMappedObject<SummarizedSession>(encoreVersioned.SerializedData, out summarizedSession);
        }

        public static EncoreBinarySerializationStatus DeSerializeHealthStats(ImEncoreBinarySerialized encoreVersioned, out HealthStats healthStats)
        {
            return DeserializeBinaryMappedObject<HealthStats>(encoreVersioned.SerializedData, out healthStats);
        }

        private static EncoreBinarySerializationStatus SerializeBinaryMappedObject<T>(T binaryMappedObject, EncoreBinarySerializedTypes typeBeingSerialized, out ImEncoreBinarySerialized binaryBufferWrapper) where T : BinaryMappedObject, new()
        {
            // Cleared first so that every exit path assigns the out parameter.
            binaryBufferWrapper = null;
            try
            {
                // The wrapper exists before writing starts, so a failed write can leave the out
                // value as a wrapper whose SerializedData is still null.
                binaryBufferWrapper = new ImEncoreBinarySerialized()
                {
                    VersionedType = typeBeingSerialized
                };
                using (MemoryStream underlyingStreamToSerializeTo = new MemoryStream())
                {
                    // UnicodeEncoding makes strings and chars UTF-16, and the reader side uses the
                    // same encoding, which it must keep matching.
                    using (BinaryWriter binaryWriter = new BinaryWriter(underlyingStreamToSerializeTo, new UnicodeEncoding()))
                    {
                        binaryWriter.Write(binaryMappedObject);
                        // Flush pushes any buffered bytes into the stream before ToArray copies
                        // them.
                        binaryWriter.Flush();
                        binaryBufferWrapper.SerializedData = underlyingStreamToSerializeTo.ToArray();
                        return EncoreBinarySerializationStatus.Success;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogError(string.Format("EncoreBinarySerializer:Serialize {0} - {1} Caught", typeof(T).FullName, ex.GetType().FullName), ex, typeof(EncoreBinarySerializer));
                return EncoreBinarySerializationStatus.Failure_Serializing;
            }
        }

        private static EncoreBinarySerializationStatus DeserializeBinaryMappedObject<T>(byte[] binaryBuffer, out T binaryMappedObject) where T : BinaryMappedObject, new()
        {
            // Stays null unless the whole read succeeds.
            binaryMappedObject = default(T);
            try
            {
                // A null SerializedData makes the MemoryStream constructor throw
                // ArgumentNullException, which the catch below turns into Failure_Deserializing.
                using (MemoryStream underlyingStreamToDeserializefrom = new MemoryStream(binaryBuffer))
                {
                    using (BinaryReader binaryReader = new BinaryReader(underlyingStreamToDeserializefrom, new UnicodeEncoding()))
                    {
                        // Truncated data, or a version newer than T supports, throws and ends in
                        // Failure_Deserializing; bytes left over after the object are not checked.
                        binaryMappedObject = binaryReader.ReadBinaryMappedObject<T>();
                        return EncoreBinarySerializationStatus.Success;
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the type names reach the log message; the caller sees just the returned
                // status.
                Log.LogError(string.Format("EncoreBinarySerializer:DeSerialize {0} - {1} Caught", typeof(T).FullName, ex.GetType().FullName), ex, typeof(EncoreBinarySerializer));
                return EncoreBinarySerializationStatus.Failure_Deserializing;
            }
        }
    }
}
