/*
 * Models mobile network access entries and the device setting bytes that choose among them. A
 * MobileNetwork maps to and from a fixed 96-byte record of four text fields: name 16, APN 32, user
 * 24 and password 24 bytes. MobileNetworks keeps its editable list apart from a raw settings array
 * whose first two bytes are the selected and last used network. Setting either byte writes the
 * whole array back through a delegate at once, while list edits are not sent anywhere by this
 * class.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Valnenix.System;

namespace Valnenix.digiDevice
{
    public class MobileNetwork : ICloneable        // http://msdn.microsoft.com/en-us/library/ms228387(VS.85).aspx
    {
        public MobileNetwork()
        {
            this.Name = "";
            this.APN = "";
            this.User = "";
            this.PWD = "";
        }
        
        internal MobileNetwork(byte[] b)
        {
            // A first byte of 0xFF or 0x00 marks an empty record. The properties then stay null,
            // unlike the public constructor, which sets them to empty strings.
            if ((b[0] == 0xFF) | (b[0] == 0x00))
                return;

            this.Name = ByteArray.ToIA5String(b, 0, 16);
            this.APN = ByteArray.ToIA5String(b, 16, 32);
            this.User = ByteArray.ToIA5String(b, 48, 24);
            this.PWD = ByteArray.ToIA5String(b, 72, 24);
        }

        public string Name { get; set; }
        public string APN { get; set; }
        public string User { get; set; }
        public string PWD { get; set; }

        public byte[] ToBytes()
        {
            ByteArray b = new ByteArray(16 + 32 + 24 + 24);

            // With no name, no field is written and the 96-byte buffer is returned as created; a
            // named entry writes each field at its fixed offset.
            if (!string.IsNullOrEmpty(this.Name))
            {
                b.SetRange(00, ByteArray.FromIA5String(this.Name));
                b.SetRange(16, ByteArray.FromIA5String(this.APN));
                b.SetRange(48, ByteArray.FromIA5String(this.User));
                b.SetRange(72, ByteArray.FromIA5String(this.PWD));
            }

            return b.ToBytes();
        }

        public MobileNetwork Clone()
        {
            return (MobileNetwork)MemberwiseClone();
        }
        
        object ICloneable.Clone()
        {
            return MemberwiseClone();
        }
    }

    public class MobileNetworks : IEnumerable<MobileNetwork>, IEnumerable
    {
        private SetConfiguration setConfig;
        private byte[] data;
        private List<MobileNetwork> list;

        internal MobileNetworks(byte[] data, SetConfiguration setConfig)
        {
            this.setConfig = setConfig;
            this.data = data;

            this.list = new List<MobileNetwork>();
        }

        public void Add(MobileNetwork item)
        {
            list.Add(item);
        }

        public void Clear()
        {
            list.Clear();
        }

        public void Remove(MobileNetwork item)
        {
            list.Remove(item);
        }

        public IEnumerator<MobileNetwork> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return list.GetEnumerator();
        }

        public byte SelectedNetwork
        {
            get { return data[0]; }
            // Each set sends the entire data array, not just the changed byte.
            set { data[0] = value; setConfig(data); }
        }

        public byte LastUsedNetwork
        {
            get { return data[1]; }
            set { data[1] = value; setConfig(data); }
        }
    }
}
