using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.Reflection.Metadata;

namespace ELREVIA.PackageDesigner
{
    /// <summary>
    /// Decodes a custom attribute's constructor signature and, while doing so, reads the attribute's value blob: for
    /// each parameter it returns the fixed argument's value as text instead of the parameter's type. Values follow
    /// the invariant culture; a null string, type or array gives null, and an array gives its elements joined by ",".
    /// Enums of other assemblies are read as Int32, their usual underlying type.
    /// </summary>
    internal sealed class StringParameterValueTypeProvider : ISignatureTypeProvider<string, object>
    {
        private const ushort Prolog = 0x0001;

        private BlobReader _value;

        /// <summary>
        /// Start of the value that the last element type read, and how to read one more of it. An array's element
        /// type is decoded before the array itself, so the array goes back there to read count and elements.
        /// </summary>
        private int _lastStart;
        private Func<string> _readLast;

        public StringParameterValueTypeProvider(MetadataReader reader, BlobHandle customAttributeValue)
        {
            _value = reader.GetBlobReader(customAttributeValue);
            if (_value.ReadUInt16() != Prolog)
                throw new BadImageFormatException("The custom attribute value has no prolog.");
        }

        public string GetPrimitiveType(PrimitiveTypeCode typeCode)
        {
            // The constructor's void return type is decoded first and has no value.
            if (typeCode == PrimitiveTypeCode.Void)
                return null;
            return Read(() => ReadPrimitive(typeCode));
        }

        public string GetTypeFromDefinition(MetadataReader reader, TypeDefinitionHandle handle, byte rawTypeKind)
        {
            var definition = reader.GetTypeDefinition(handle);
            return GetNamedType(reader, definition.Namespace, definition.Name, rawTypeKind, () => GetEnumUnderlyingType(reader, definition));
        }

        public string GetTypeFromReference(MetadataReader reader, TypeReferenceHandle handle, byte rawTypeKind)
        {
            var reference = reader.GetTypeReference(handle);
            return GetNamedType(reader, reference.Namespace, reference.Name, rawTypeKind, () => PrimitiveTypeCode.Int32);
        }

        public string GetSZArrayType(string elementType)
        {
            var readElement = _readLast ?? throw new BadImageFormatException("An array argument has no element type.");
            _value.Offset = _lastStart;
            return ReadArray(readElement);
        }

        public string GetTypeFromSpecification(MetadataReader reader, object genericContext, TypeSpecificationHandle handle, byte rawTypeKind) => throw NotAnAttributeArgument();

        public string GetArrayType(string elementType, ArrayShape shape) => throw NotAnAttributeArgument();

        public string GetByReferenceType(string elementType) => throw NotAnAttributeArgument();

        public string GetPointerType(string elementType) => throw NotAnAttributeArgument();

        public string GetGenericInstantiation(string genericType, ImmutableArray<string> typeArguments) => throw NotAnAttributeArgument();

        public string GetGenericMethodParameter(object genericContext, int index) => throw NotAnAttributeArgument();

        public string GetGenericTypeParameter(object genericContext, int index) => throw NotAnAttributeArgument();

        public string GetFunctionPointerType(MethodSignature<string> signature) => throw NotAnAttributeArgument();

        public string GetModifiedType(string modifier, string unmodifiedType, bool isRequired) => throw NotAnAttributeArgument();

        public string GetPinnedType(string elementType) => throw NotAnAttributeArgument();

        private string GetNamedType(MetadataReader reader, StringHandle ns, StringHandle name, byte rawTypeKind, Func<PrimitiveTypeCode> enumUnderlyingType)
        {
            if (reader.GetString(ns) == "System" && reader.GetString(name) == "Type")
                return Read(() => _value.ReadSerializedString());
            // The only value types allowed as attribute parameters, besides the primitives, are enums.
            if (rawTypeKind == (byte)SignatureTypeKind.ValueType)
            {
                var underlying = enumUnderlyingType();
                return Read(() => ReadPrimitive(underlying));
            }
            throw NotAnAttributeArgument();
        }

        private string Read(Func<string> readOne)
        {
            _lastStart = _value.Offset;
            _readLast = readOne;
            return readOne();
        }

        private string ReadPrimitive(PrimitiveTypeCode typeCode)
        {
            switch (typeCode)
            {
                case PrimitiveTypeCode.Boolean: return Text(_value.ReadBoolean());
                case PrimitiveTypeCode.Char: return Text(_value.ReadChar());
                case PrimitiveTypeCode.SByte: return Text(_value.ReadSByte());
                case PrimitiveTypeCode.Byte: return Text(_value.ReadByte());
                case PrimitiveTypeCode.Int16: return Text(_value.ReadInt16());
                case PrimitiveTypeCode.UInt16: return Text(_value.ReadUInt16());
                case PrimitiveTypeCode.Int32: return Text(_value.ReadInt32());
                case PrimitiveTypeCode.UInt32: return Text(_value.ReadUInt32());
                case PrimitiveTypeCode.Int64: return Text(_value.ReadInt64());
                case PrimitiveTypeCode.UInt64: return Text(_value.ReadUInt64());
                case PrimitiveTypeCode.Single: return Text(_value.ReadSingle());
                case PrimitiveTypeCode.Double: return Text(_value.ReadDouble());
                case PrimitiveTypeCode.String: return _value.ReadSerializedString();
                case PrimitiveTypeCode.Object: return ReadBoxed();
                default: throw NotAnAttributeArgument();
            }
        }

        /// <summary>
        /// An object parameter's value carries its type first (ECMA-335 II.23.3).
        /// </summary>
        private string ReadBoxed()
        {
            var typeCode = _value.ReadSerializationTypeCode();
            switch (typeCode)
            {
                case SerializationTypeCode.Type:
                    return _value.ReadSerializedString();
                case SerializationTypeCode.Enum:
                    _value.ReadSerializedString();
                    return Text(_value.ReadInt32());
                case SerializationTypeCode.SZArray:
                    var elementTypeCode = _value.ReadSerializationTypeCode();
                    return ReadArray(() => ReadPrimitive((PrimitiveTypeCode)elementTypeCode));
                default:
                    // The remaining serialization type codes share their values with the primitive type codes.
                    return ReadPrimitive((PrimitiveTypeCode)typeCode);
            }
        }

        /// <summary>
        /// An array value: its element count (all bits set for a null array), then the elements.
        /// </summary>
        private string ReadArray(Func<string> readElement)
        {
            var count = _value.ReadUInt32();
            if (count == uint.MaxValue)
                return null;
            var elements = new List<string>();
            for (var i = 0; i < count; i++)
                elements.Add(readElement());
            return string.Join(",", elements);
        }

        private static PrimitiveTypeCode GetEnumUnderlyingType(MetadataReader reader, TypeDefinition definition)
        {
            foreach (var handle in definition.GetFields())
            {
                var field = reader.GetFieldDefinition(handle);
                if ((field.Attributes & System.Reflection.FieldAttributes.Static) == 0)
                {
                    var signature = reader.GetBlobReader(field.Signature);
                    signature.ReadSignatureHeader();
                    return (PrimitiveTypeCode)signature.ReadSignatureTypeCode();
                }
            }
            return PrimitiveTypeCode.Int32;
        }

        private static string Text(IConvertible value) => value.ToString(CultureInfo.InvariantCulture);

        private static BadImageFormatException NotAnAttributeArgument() =>
            new BadImageFormatException("The attribute constructor has a parameter type that attribute arguments cannot have.");
    }
}
