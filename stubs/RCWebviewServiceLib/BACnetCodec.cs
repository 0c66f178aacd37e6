// Part of the stand-in for the device service (see Webview.cs): the BACnet encoding (ASHRAE 135,
// clause 20.2) of the service data that the device service's BACnet requests carry, Base64
// encoded as the program hands them over, and of the answers it gives back.

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RCWebviewServiceLib
{
    /// <summary>
    /// Reads and writes BACnet tagged values.
    /// </summary>
    public static class BACnetCodec
    {
        /// <summary>
        /// The application tags of the primitive values.
        /// </summary>
        public const int Null = 0, Boolean = 1, Unsigned = 2, Signed = 3, Real = 4, Double = 5, CharacterString = 7, Enumerated = 9, Date = 10, Time = 11, ObjectIdentifier = 12;

        /// <summary>
        /// The tags of the data, in order.
        /// </summary>
        public static List<Tag> Decode(byte[] data)
        {
            var tags = new List<Tag>();
            for (int at = 0; at < data.Length;)
            {
                byte header = data[at++];
                var tag = new Tag { Number = header >> 4, IsContext = (header & 0x08) != 0 };
                if (tag.Number == 15)
                {
                    tag.Number = data[at++];
                }

                int length = header & 0x07;
                if (tag.IsContext && (length == 6 || length == 7))
                {
                    tag.IsOpening = length == 6;
                    tag.IsClosing = length == 7;
                    tags.Add(tag);
                    continue;
                }

                if (!tag.IsContext && tag.Number == BACnetCodec.Boolean)
                {
                    tag.Content = new[] { (byte)length };
                    tags.Add(tag);
                    continue;
                }

                if (length == 5)
                {
                    length = data[at++];
                    if (length == 254 || length == 255)
                    {
                        int size = length == 254 ? 2 : 4;
                        length = data.Skip(at).Take(size).Aggregate(0, (value, next) => (value << 8) | next);
                        at += size;
                    }
                }

                tag.Content = data.Skip(at).Take(length).ToArray();
                at += length;
                tags.Add(tag);
            }

            return tags;
        }

        /// <summary>
        /// The tag's header and content.
        /// </summary>
        public static byte[] Encode(int number, bool isContext, byte[] content)
        {
            var bytes = new List<byte>();
            int length = content.Length;
            bytes.Add((byte)(((number < 15 ? number : 15) << 4) | (isContext ? 0x08 : 0) | (length < 5 ? length : 5)));
            if (number >= 15)
            {
                bytes.Add((byte)number);
            }

            if (length >= 5 && length < 254)
            {
                bytes.Add((byte)length);
            }
            else if (length >= 254)
            {
                bytes.AddRange(new byte[] { 254, (byte)(length >> 8), (byte)length });
            }

            bytes.AddRange(content);
            return bytes.ToArray();
        }

        /// <summary>
        /// An opening (or closing) tag of the context tag number.
        /// </summary>
        public static byte[] Bracket(int number, bool closing)
        {
            return new[] { (byte)((number << 4) | 0x08 | (closing ? 7 : 6)) };
        }

        /// <summary>
        /// An unsigned number in the fewest bytes.
        /// </summary>
        public static byte[] UnsignedContent(uint value)
        {
            byte[] bytes = BitConverter.GetBytes(value).Reverse().SkipWhile(b => b == 0).ToArray();
            return bytes.Length == 0 ? new byte[] { 0 } : bytes;
        }

        /// <summary>
        /// The application-tagged encoding of the value: null as Null, a bool as Boolean, a whole
        /// number as Unsigned (Signed when negative), another number as Real, text as
        /// CharacterString.
        /// </summary>
        public static byte[] EncodeApplication(object value)
        {
            switch (value)
            {
                case null:
                    return new byte[] { 0x00 };
                case bool flag:
                    return new[] { (byte)(0x10 | (flag ? 1 : 0)) };
                case int whole when whole >= 0:
                    return BacnetEncode(BACnetCodec.Unsigned, BACnetCodec.UnsignedContent((uint)whole));
                case int negative:
                    return BacnetEncode(BACnetCodec.Signed, BitConverter.GetBytes(negative).Reverse().ToArray());
                case uint unsigned:
                    return BacnetEncode(BACnetCodec.Unsigned, BACnetCodec.UnsignedContent(unsigned));
                case float real:
                    return BacnetEncode(BACnetCodec.Real, BitConverter.GetBytes(real).Reverse().ToArray());
                default:
                    return BacnetEncode(BACnetCodec.CharacterString, new byte[] { 0 }.Concat(Encoding.UTF8.GetBytes(value.ToString())).ToArray());
            }
        }

        /// <summary>
        /// The value of an application tag: null, bool, uint (Unsigned, Enumerated), int, float,
        /// double, string, or the content bytes of other tags.
        /// </summary>
        public static object DecodeApplication(Tag tag)
        {
            byte[] content = tag.Content;
            switch (tag.Number)
            {
                case BACnetCodec.Null:
                    return null;
                case BACnetCodec.Boolean:
                    return content[0] != 0;
                case BACnetCodec.Unsigned:
                case BACnetCodec.Enumerated:
                    return tag.AsUnsigned();
                case BACnetCodec.Signed:
                    return content.Aggregate((content[0] & 0x80) != 0 ? -1 : 0, (value, next) => (value << 8) | next);
                case BACnetCodec.Real:
                    return BitConverter.ToSingle(content.Reverse().ToArray(), 0);
                case BACnetCodec.Double:
                    return BitConverter.ToDouble(content.Reverse().ToArray(), 0);
                case BACnetCodec.CharacterString:
                    return Encoding.UTF8.GetString(content, 1, content.Length - 1);
                default:
                    return content;
            }
        }

        private static byte[] BacnetEncode(int number, byte[] content)
        {
            return BACnetCodec.Encode(number, false, content);
        }

        /// <summary>
        /// One tag of BACnet data.
        /// </summary>
        public class Tag
        {
            /// <summary>
            /// Gets or sets the tag number.
            /// </summary>
            public int Number { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether it is a context tag.
            /// </summary>
            public bool IsContext { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether it is an opening tag.
            /// </summary>
            public bool IsOpening { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether it is a closing tag.
            /// </summary>
            public bool IsClosing { get; set; }

            /// <summary>
            /// Gets or sets the content bytes.
            /// </summary>
            public byte[] Content { get; set; } = new byte[0];

            /// <summary>
            /// The content as an unsigned number.
            /// </summary>
            public uint AsUnsigned()
            {
                return this.Content.Aggregate(0u, (value, next) => (value << 8) | next);
            }
        }
    }
}
