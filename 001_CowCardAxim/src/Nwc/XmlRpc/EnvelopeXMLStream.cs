using System;
using System.IO;

namespace Nwc.XmlRpc
{
	/// <summary>
	/// Presents an ObjectSerializer list file as one XML-RPC array. Such a file is a bare first
	/// value (xmlEnvelopeSerialize) followed by "&lt;/value&gt;&lt;value&gt;" and a value for
	/// every append (xmlEnvelopeAppend), so it is wrapped in
	/// &lt;array&gt;&lt;data&gt;&lt;value&gt; ... &lt;/value&gt;&lt;/data&gt;&lt;/array&gt;.
	/// Read-only; closing it closes the file.
	/// </summary>
	internal class EnvelopeXMLStream : System.IO.Stream
	{
		private Stream encapsulatedStream;
		private static byte[] envelopePrefix = Overhead.encoding.GetBytes("<array><data><value>");
		private static byte[] envelopeSuffix = Overhead.encoding.GetBytes("</value></data></array>");

		private MemoryStream prefixStream = new MemoryStream(envelopePrefix);
		private MemoryStream suffixStream = new MemoryStream(envelopeSuffix);

		public EnvelopeXMLStream(Stream encapsulatedStream)
		{
			this.encapsulatedStream = encapsulatedStream;
		}

		public override int ReadByte()
		{
			int result = prefixStream.ReadByte();
			if (result == -1)
				result = encapsulatedStream.ReadByte();
			if (result == -1)
				result = suffixStream.ReadByte();
			return result;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			for (int i = 0; i < count; i++)
			{
				int result = ReadByte();
				if (result == -1)
					return i;
				buffer[offset + i] = (byte)result;
			}
			return count;
		}

		public override bool CanRead { get { return true; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return false; } }

		public override long Length
		{
			get { return prefixStream.Length + encapsulatedStream.Length + suffixStream.Length; }
		}

		public override long Position
		{
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
		}

		public override void Flush()
		{
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long l)
		{
			throw new NotSupportedException();
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException();
		}

		public override void Close()
		{
			encapsulatedStream.Close();
			base.Close();
		}
	}
}
