/*
 * Base for versioned binary records: each object writes a leading version byte, then the entries
 * of ValuesToSerialize in order, and nested BinaryMappedObject values repeat that pattern with
 * their own version byte. Reading is split: the caller consumes the version byte, then
 * LoadPreviousVersionFromBinaryReader either reads the current layout directly or walks down the
 * PreviousVersion chain until a version matches, converting upward one level at a time on the way
 * back. Each derived type must keep ValuesToSerialize and LoadFromBinaryReader in the same order
 * and widths. AddChildNode is a small helper for XML debug output.
 */
using System;
using System.IO;
using System.Xml;
using Encore.Utilities;

namespace Zentevik.Obtedex.TherapyDataContainers.PSTD
{
    public abstract class BinaryMappedObject
    {
        /// <summary>
        /// Returns a byte value that represents the version of the derived type
        /// </summary>
        public abstract byte Version { get; }

        /// <summary>
        /// Return and array of objects that must all be of primitive MSDN Types
        /// supported by the BinaryReader class - http://msdn.microsoft.com/en-us/library/sytes3z5(v=vs.110).aspx
        /// If the object being serialized is TimeSpan, then set the appropriate bit value for the MSB of the bitmask for such property
        /// </summary>
        protected abstract object[] ValuesToSerialize { get; }

        /// <summary>
        /// Returns an instance of the next-older layout; the base reads this getter once per load
        /// and later calls ConvertFromPreviousVersion, so an implementation must keep a reference
        /// to the object it returned.
        /// </summary>
        protected abstract BinaryMappedObject PreviousVersion { get; }
        /// <summary>
        /// Reads the fields that follow the version byte, in the same order and widths that
        /// ValuesToSerialize wrote them.
        /// </summary>
        protected abstract void LoadFromBinaryReader(BinaryReader readerToReadContentsFrom);
        /// <summary>
        /// Runs only after the object from PreviousVersion has been loaded, and copies its values
        /// into this object's current-version properties.
        /// </summary>
        protected abstract void ConvertFromPreviousVersion();

        /// <summary>
        /// The element is created from doc so that it can be appended under parent, which must
        /// belong to the same document.
        /// </summary>
        internal static void AddChildNode(XmlDocument doc, XmlElement parent, string childName, string attrName, string attrValue)
        {
            var node = doc.CreateElement(childName);
            node.SetAttribute(attrName, attrValue);
            parent.AppendChild(node);
        }

        /// <summary>
        /// No type tags or counts are written, only the version byte and the raw values, so the
        /// reader must know the whole layout from the version alone.
        /// </summary>
        internal void WriteToBinaryWriter(BinaryWriter writerToWriteContentsTo)
        {
            writerToWriteContentsTo.Write(this.Version);

            // Entries must be non-null because the type comes from GetType; enums are cast to byte
            // by the shown types, otherwise they would fall to their underlying integer type code.
            foreach (object valueToSerialize in ValuesToSerialize)
            {
                // Nested objects write their own version byte first, so they have to be read back
                // with ReadBinaryMappedObject.
                if (valueToSerialize is BinaryMappedObject)
                {
                    (valueToSerialize as BinaryMappedObject).WriteToBinaryWriter(writerToWriteContentsTo);
                }
                else
                {
                    // The TypeCode picks the BinaryWriter overload for the boxed runtime type, so
                    // each unboxing cast below must match that type exactly.
                    switch (Type.GetTypeCode(valueToSerialize.GetType()))
                    {
                        case TypeCode.Boolean:
                            writerToWriteContentsTo.Write((bool)valueToSerialize);
                            break;

                        case TypeCode.Byte:
                            writerToWriteContentsTo.Write((byte)valueToSerialize);
                            break;

                        case TypeCode.Char:
                            writerToWriteContentsTo.Write((char)valueToSerialize);
                            break;

                        case TypeCode.DateTime:
                            // ReadDateTime reads this value back as a UInt32 before converting it.
                            writerToWriteContentsTo.Write(((DateTime)valueToSerialize).DateTimeToCtimeStructure());
                            break;

                        case TypeCode.Decimal:
                            writerToWriteContentsTo.Write((decimal)valueToSerialize);
                            break;

                        case TypeCode.Double:
                            writerToWriteContentsTo.Write((double)valueToSerialize);
                            break;

                        case TypeCode.Int16:
                            writerToWriteContentsTo.Write((Int16)valueToSerialize);
                            break;

                        case TypeCode.Int32:
                            writerToWriteContentsTo.Write((Int32)valueToSerialize);
                            break;

                        case TypeCode.Int64:
                            writerToWriteContentsTo.Write((Int64)valueToSerialize);
                            break;

                        case TypeCode.SByte:
                            writerToWriteContentsTo.Write((sbyte)valueToSerialize);
                            break;

                        case TypeCode.Single:
                            writerToWriteContentsTo.Write((Single)valueToSerialize);
                            break;

                        case TypeCode.String:
                            // BinaryWriter prefixes a string with its byte length, and the bytes
                            // depend on the writer's encoding.
                            writerToWriteContentsTo.Write((String)valueToSerialize);
                            break;

                        case TypeCode.UInt16:
                            writerToWriteContentsTo.Write((UInt16)valueToSerialize);
                            break;

                        case TypeCode.UInt32:
                            writerToWriteContentsTo.Write((UInt32)valueToSerialize);
                            break;

                        case TypeCode.UInt64:
                            writerToWriteContentsTo.Write((UInt64)valueToSerialize);
                            break;

                        default:
                            // TimeSpan has TypeCode.Object and lands here; only whole seconds are
                            // kept, so 90.7 s is written as 90 and ReadTimeSpan returns 00:01:30.
                            if (valueToSerialize is TimeSpan)
                            {
                                writerToWriteContentsTo.Write((UInt32)((TimeSpan)valueToSerialize).TotalSeconds);
                            }
                            else
                            {
                                throw new Exception("The type of the valueToSerialize is an unsupported type: " + valueToSerialize.GetType().FullName);
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Expects the version byte to have been consumed already. Example: a version-4 buffer read
        /// into a V5 type makes the V4 object load itself, then the V5 object copies its fields.
        /// </summary>
        internal void LoadPreviousVersionFromBinaryReader(BinaryReader readerToReadContentsFrom, byte version)
        {
            if (version == this.Version)
            {
                LoadFromBinaryReader(readerToReadContentsFrom);
            }
            else
            {
                // The recursion stops at the first level whose Version equals the stored one; the
                // shown V3 types throw NotSupportedException here, so older data cannot be read
                // into them.
                PreviousVersion.LoadPreviousVersionFromBinaryReader(readerToReadContentsFrom, version);
                ConvertFromPreviousVersion();
            }
        }
    }
}
