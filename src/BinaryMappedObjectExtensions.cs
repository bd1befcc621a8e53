/*
 * Extension methods on BinaryWriter and BinaryReader that frame BinaryMappedObject values. Writing
 * delegates to the object. Reading consumes the version byte, refuses versions newer than the
 * target type and hands the rest to the version chain. ReadTimeSpan and ReadDateTime mirror the
 * TimeSpan and DateTime cases of the writer.
 */
using System;
using System.IO;
using Encore.Utilities;

namespace Zentevik.Obtedex.TherapyDataContainers.PSTD
{
    public static class BinaryMappedObjectExtensions
    {
        /// <summary>
        /// Returns the writer so that calls can be chained.
        /// </summary>
        public static BinaryWriter Write(this BinaryWriter target, BinaryMappedObject objectToWriteToBinaryWriter)
        {
            objectToWriteToBinaryWriter.WriteToBinaryWriter(target);
            return target;
        }

        public static T ReadBinaryMappedObject<T>(this BinaryReader target) where T : BinaryMappedObject, new()
        {
            byte versionReadFromSerializedBuffer = target.ReadByte();
            T results = new T();
            // Older versions pass on to the conversion chain; only newer ones are refused, before
            // any field is read.
            if (versionReadFromSerializedBuffer > results.Version)
            {
                throw new InvalidOperationException(
                    "The version of the object is greater than the current version that can be deserialized, version: " + 
                    versionReadFromSerializedBuffer.ToString() + ", max supported version: " +
                    results.Version.ToString());
            }
            results.LoadPreviousVersionFromBinaryReader(target, versionReadFromSerializedBuffer);
            return results;
        }

        public static TimeSpan ReadTimeSpan(this BinaryReader target)
        {
            return TimeSpan.FromSeconds(target.ReadUInt32());
        }

        public static DateTime ReadDateTime(this BinaryReader target)
        {
            return target.ReadUInt32().CtimeStructureToDateTime();
        }
    }
}
