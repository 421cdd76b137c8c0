/*
 * Models the header of an ENAPI command: zero or more extension-table prefix bytes, one command
 * byte and a length field of zero, one or two bytes. A command comes from a typed enum value,
 * where the enum type picks the prefix, or from raw bytes, where leading bytes that are
 * extension-table members form the prefix and the first other byte is the command. The length
 * field's width follows from the first prefix byte unless an override is set. The field holds the
 * whole packet length, so parsing subtracts HeaderLength to get PayloadLength and ToBytes adds it
 * back. ToBytes emits only the header, and the caller writes the payload.
 */
using Velsavo.Helpers;
using System;
using System.IO;

namespace Velsavo.Enapi.Models
{
	public class EnapiCommand : IEquatable<EnapiCommand>
	{
		/// <summary>
		/// Shared prefix arrays: every command created from an enum gets one of these same
		/// instances as ExtensionBytes, and GetCommandType matches against them. Table 4 is the
		/// only two-byte prefix.
		/// </summary>
		public static readonly byte[] ExtentionTable1Bytes = new byte[] { (byte)EnapiExtensionTable.ENAPI_EXTENSION_TABLE_1 };
		public static readonly byte[] ExtentionTable2Bytes = new byte[] { (byte)EnapiExtensionTable.ENAPI_EXTENSION_TABLE_2 };
		public static readonly byte[] ExtentionTable3Bytes = new byte[] { (byte)EnapiExtensionTable.ENAPI_EXTENSION_TABLE_3 };
		public static readonly byte[] ExtentionTable41Bytes = new byte[] { (byte)EnapiExtensionTable.ENAPI_EXTENSION_TABLE_4, (byte)EnapiExtensionTable.DLMS_COSEM };

		public byte[] ExtensionBytes { get; private set; }
		public byte CommandByte { get; private set; }
		public uint PayloadLength { get; private set; }
		/// <summary>
		/// When null, LengthField is derived from the first extension byte. A parsed command can
		/// pin it to another width, including none.
		/// </summary>
		private EnapiLengthField? LengthFieldOverride;

		private EnapiCommand()
		{
		}

		public static EnapiCommand Create(EnapiBaseCommand command, uint payloadLength = 0)
		{
			return new EnapiCommand()
			{
				ExtensionBytes = GetExtensionTableBytes<EnapiBaseCommand>(),
				CommandByte = (byte)command,
				PayloadLength = payloadLength
			};
		}

		public static EnapiCommand Create(EnapiExtentionTable1Command command, uint payloadLength = 0)
		{
			return new EnapiCommand() { ExtensionBytes = GetExtensionTableBytes<EnapiExtentionTable1Command>(), CommandByte = (byte)command, PayloadLength = payloadLength };
		}

		public static EnapiCommand Create(EnapiExtentionTable2Command command, uint payloadLength = 0)
		{
			return new EnapiCommand() { ExtensionBytes = GetExtensionTableBytes<EnapiExtentionTable2Command>(), CommandByte = (byte)command, PayloadLength = payloadLength };
		}

		public static EnapiCommand Create(EnapiExtentionTable3Command command, uint payloadLength = 0)
		{
			return new EnapiCommand() { ExtensionBytes = GetExtensionTableBytes<EnapiExtentionTable3Command>(), CommandByte = (byte)command, PayloadLength = payloadLength };
		}

		public static EnapiCommand Create(EnapiExtentionTable41Command command, uint payloadLength = 0)
		{
			return new EnapiCommand() { ExtensionBytes = GetExtensionTableBytes<EnapiExtentionTable41Command>(), CommandByte = (byte)command, PayloadLength = payloadLength };
		}

		/// <summary>
		/// Maps the enum type to its prefix. Base commands have no prefix and so get a null
		/// ExtensionBytes, which GetCommandType relies on.
		/// </summary>
		private static byte[] GetExtensionTableBytes<T>() where T : struct, Enum
		{
			if (typeof(T) == typeof(EnapiBaseCommand))
			{
				return null;
			}
			else if (typeof(T) == typeof(EnapiExtentionTable1Command))
			{
				return ExtentionTable1Bytes;
			}
			else if (typeof(T) == typeof(EnapiExtentionTable2Command))
			{
				return ExtentionTable2Bytes;
			}
			else if (typeof(T) == typeof(EnapiExtentionTable3Command))
			{
				return ExtentionTable3Bytes;
			}
			else if (typeof(T) == typeof(EnapiExtentionTable41Command))
			{
				return ExtentionTable41Bytes;
			}
			else
			{
				throw new Exception("Unsupported ENAPI command set T");
			}
		}

		/// <summary>
		/// The explicit payloadLength skips reading a length field. The override is applied after
		/// construction, so it affects only later LengthField, HeaderLength and ToBytes results.
		/// </summary>
		public static EnapiCommand Create(byte[] dataBytes, uint dataBytesOffset, uint payloadLength, EnapiLengthField lengthField)
		{
			var command = Create(dataBytes, dataBytesOffset, payloadLength);
			if (command != null) { command.LengthFieldOverride = lengthField; }
			return command;
		}
		/// <summary>
		/// Returns null when dataBytes is null, when the offset is past the end, or when every
		/// remaining byte is an extension-table member. Without payloadLength, the length field is
		/// read from dataBytes after the prefix and command byte.
		/// </summary>
		public static EnapiCommand Create(byte[] dataBytes, uint dataBytesOffset = 0, uint? payloadLength = null)
		{
			MemoryStream extensionsStream = new MemoryStream();

			byte? commandByte = null;
			for (uint i = dataBytesOffset; dataBytes != null && i < dataBytes.Length; i++)
			{
				if (EnumHelper.IsValidMember<EnapiExtensionTable>(dataBytes[i]))
				{
					extensionsStream.WriteByte(dataBytes[i]);
				}
				else
				{
					commandByte = dataBytes[i];
					break;
				}
			}

			if (commandByte != null)
			{
				// An empty prefix becomes null, so parsed base commands behave like enum-created
				// ones in GetCommandType and Equals.
				var commandExtensionBytes = extensionsStream.Length > 0 ? extensionsStream.ToArray() : null;

				var retval = new EnapiCommand()
				{
					ExtensionBytes = commandExtensionBytes,
					CommandByte = commandByte.Value,
					PayloadLength = payloadLength.GetValueOrDefault()
				};

				if (payloadLength == null)
				{
					retval.RevalidatePayloadLength(dataBytes, dataBytesOffset);
				}

				return retval;
			}
			return null;
		}

		internal void RevalidatePayloadLength(byte[] dataBytes, uint dataBytesOffset, EnapiLengthField? lengthField = null)
		{
			if (lengthField != null) { LengthFieldOverride = lengthField; }

			// The length field sits right after the prefix and command byte, at the offset plus 1
			// plus the prefix length.
			uint payloadOffset = Convert.ToUInt32(1 + (ExtensionBytes?.Length ?? 0));
			var payloadLengthOffset = dataBytesOffset + payloadOffset;

			uint payloadLength;
			switch (LengthField)
			{
				// With no length field, the payload runs to the end of dataBytes.
				case EnapiLengthField.ENAPI_LENGTH_FIELD_NONE:
					PayloadLength = Convert.ToUInt32(dataBytes.Length) - payloadLengthOffset;
					return;
				case EnapiLengthField.ENAPI_LENGTH_FIELD_8BIT:
					if (payloadLengthOffset + 1 > dataBytes.Length) { throw new Exception($"Missing length-byte while creating/parsing command {this}"); }
					payloadLength = dataBytes[payloadLengthOffset + 0];
					break;
				case EnapiLengthField.ENAPI_LENGTH_FIELD_16BIT:
					if (payloadLengthOffset + 2 > dataBytes.Length) { throw new Exception($"Missing length-word while creating/parsing command {this}"); }
					payloadLength = ByteHelper.BytesToUnsignedShort(dataBytes, payloadLengthOffset);
					break;
				default:
					throw new Exception($"Invalid length-field {LengthField} when creating/parsing command {this}");
			}
			// The field counts the whole packet. Example: one prefix byte, a command byte and an
			// 8-bit field give HeaderLength 3, so a length byte of 7 yields PayloadLength 4.
			PayloadLength = payloadLength - HeaderLength;
		}

		/// <summary>
		/// Returns null for a prefix that matches none of the four tables.
		/// </summary>
		public Type GetCommandType()
		{
			if (ExtensionBytes == null)
			{
				return typeof(EnapiBaseCommand);
			}
			else if (MatchesExtensionBytes(ExtentionTable1Bytes))
			{
				return typeof(EnapiExtentionTable1Command);
			}
			else if (MatchesExtensionBytes(ExtentionTable2Bytes))
			{
				return typeof(EnapiExtentionTable2Command);
			}
			else if (MatchesExtensionBytes(ExtentionTable3Bytes))
			{
				return typeof(EnapiExtentionTable3Command);
			}
			else if (MatchesExtensionBytes(ExtentionTable41Bytes))
			{
				return typeof(EnapiExtentionTable41Command);
			}
			return null;
		}

		private bool MatchesExtensionBytes(byte[] bytes)
		{
			bool retval = true;
			if ((ExtensionBytes?.Length ?? 0) != (bytes?.Length ?? 0))
			{
				retval = false;
			}
			else
			{
				for (int i = 0; i < ExtensionBytes.Length; i++)
				{
					if (ExtensionBytes[i] != bytes[i])
					{
						retval = false;
						break;
					}
				}
			}
			return retval;
		}

		/// <summary>
		/// Succeeds only when the prefix belongs to T's table and the command byte is a named
		/// member of T; otherwise it throws.
		/// </summary>
		public T GetCommandByteAsEnum<T>() where T : struct, Enum
		{
			if (GetCommandType() == typeof(T) && Enum.IsDefined(typeof(T), CommandByte))
			{
				return (T)(object)CommandByte;
			}
			throw new Exception($"Invalid ENAPI command-byte! {CommandByte.ToString("X2")}h is NOT defined in the {typeof(T)} enum");
		}
		/// <summary>
		/// Turns any exception from the strict version into null, so a mismatched table or an
		/// undefined byte can be tested without a try block.
		/// </summary>
		public T? TryGetCommandByteAsEnum<T>() where T : struct, Enum
		{
			try
			{
				return GetCommandByteAsEnum<T>();
			}
			catch { }
			return null;
		}

		/// <summary>
		/// Compares only the prefix bytes and the command byte, ignoring PayloadLength and the
		/// length-field override. A parsed reply therefore equals a freshly created command of the
		/// same kind.
		/// </summary>
		public bool Equals(EnapiCommand other)
		{
			if (other != null)
			{
				bool extByesEqual = true;
				if (ExtensionBytes == null)
				{
					extByesEqual = other.ExtensionBytes == null;
				}
				else if ((ExtensionBytes?.Length ?? 0) != (other.ExtensionBytes?.Length ?? 0)) { extByesEqual = false; }
				else
				{
					for (int i = 0; i < ExtensionBytes.Length; i++)
					{
						if (ExtensionBytes[i] != other.ExtensionBytes[i])
						{
							extByesEqual = false;
						}
					}
				}

				if (extByesEqual)
				{
					return CommandByte == other.CommandByte;
				}
			}
			return false;
		}

		public override string ToString()
		{
			return ToString(ExtensionBytes, CommandByte);
		}
		private static string ToString(byte[] extensionBytes, byte commandByte)
		{
			var retval = ByteHelper.ByteToHexString(commandByte);
			if (extensionBytes != null)
			{
				retval = $"{ByteHelper.BytesToHexString(extensionBytes)} {retval}";
			}
			return retval;
		}

		/// <summary>
		/// Writes the prefix, the command byte and, unless skipped, PacketLength in the field's
		/// width. Example: a base command with PayloadLength 5 uses an 8-bit field, so HeaderLength
		/// is 2 and PacketLength 7, giving the command byte followed by 07.
		/// </summary>
		public byte[] ToBytes(bool skipLengthField = false)
		{
			MemoryStream stream = new MemoryStream();
			if (ExtensionBytes?.Length > 0)
			{
				stream.Write(ExtensionBytes, 0, ExtensionBytes.Length);
			}
			stream.WriteByte(CommandByte);

			if (!skipLengthField)
			{
				switch (LengthField)
				{
					case EnapiLengthField.ENAPI_LENGTH_FIELD_NONE:
						break;
					case EnapiLengthField.ENAPI_LENGTH_FIELD_8BIT:
						// The bound is checked on the whole packet, header included, not on the
						// payload alone.
						if(PacketLength > byte.MaxValue) { throw new Exception($"Packet too long ({PacketLength} > 0xFF) for command {this}"); }
						stream.WriteByte(Convert.ToByte(PacketLength));
						break;
					case EnapiLengthField.ENAPI_LENGTH_FIELD_16BIT:
						if (PacketLength > ushort.MaxValue) { throw new Exception($"Packet too long ({PacketLength} > 0xFFFF) for command {this}"); }
						stream.Write(ByteHelper.UnsignedShortToBytes(Convert.ToUInt16(PacketLength), true), 0, 2);
						break;
					default:
						throw new Exception($"Invalid length-field {LengthField} when validgenerating command header {this}");
				}
			}

			return stream.ToArray();
		}

		public uint PacketLength => HeaderLength + PayloadLength;
		public uint HeaderLength => Convert.ToUInt32(1 + (ExtensionBytes?.Length ?? 0)) + LengthFieldLength;
		public EnapiLengthField LengthField => LengthFieldOverride ?? GetLengthField(ExtensionBytes);
		public uint LengthFieldLength => GetLengthFieldSize(LengthField);

		/// <summary>
		/// A null prefix compares unequal to table 4 and gets an 8-bit field. Only a prefix
		/// starting with table 4 gets a 16-bit field.
		/// </summary>
		private static EnapiLengthField GetLengthField(byte[] extensionBytes)
		{
			var isExt4 = extensionBytes?[0] == (byte)EnapiExtensionTable.ENAPI_EXTENSION_TABLE_4;
			if (isExt4)
			{
				return EnapiLengthField.ENAPI_LENGTH_FIELD_16BIT;
			}
			return EnapiLengthField.ENAPI_LENGTH_FIELD_8BIT;
		}

		/// <summary>
		/// Ignores any override, giving the default width for a prefix alone.
		/// </summary>
		public static uint GetLengthFieldSize(byte[] extensionBytes)
		{
			return GetLengthFieldSize(GetLengthField(extensionBytes));
		}

		private static uint GetLengthFieldSize(EnapiLengthField lengthField)
		{
			switch (lengthField)
			{
				case EnapiLengthField.ENAPI_LENGTH_FIELD_NONE: return 0;
				case EnapiLengthField.ENAPI_LENGTH_FIELD_8BIT: return 1;
				case EnapiLengthField.ENAPI_LENGTH_FIELD_16BIT: return 2;
				default:
					throw new Exception($"Unsupported length field {lengthField}");
			}
		}
	}
}
