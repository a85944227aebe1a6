/*
 * Reads and writes one object as indented XML, either to a named file or to a stream passed in.
 * The constructors build an XmlSerializer for the object's type and a named mutex keyed on the
 * file name. Serialize and Deserialize take that mutex around their file access so that users of
 * the same name do not interleave. Both record the stream length in FileSize.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Quarerio.Public;

namespace Quarerio.Common.Shared
{
	public class XMLSerializator
	{
		private const int _lockTimeout = 3000;
		private readonly string _fileName = String.Empty;
		private readonly XmlSerializer _serializer;
		private readonly Stream _stream;
		private readonly Object _objectToSerialize;
		private long _fileSize;
		private readonly NamedMutex _mutex = new NamedMutex();
		
		public XMLSerializator(string fileName, Object objectToSerialize)
			: this(fileName, objectToSerialize.GetType())
		{
			_objectToSerialize = objectToSerialize;
		}

		public XMLSerializator(string fileName, Type typeObjectToSerialize)
		{
			_fileName = fileName;
			_serializer = new XmlSerializer(typeObjectToSerialize);
			// With a null file name the format yields the bare prefix, so all stream-based
			// instances share one mutex name.
			String mutexName = String.Format("XML_SERIALIZATOR_{0}", _fileName);
			if (!_mutex.CreateMutex(mutexName, false))
				_mutex.OpenMutex(mutexName, false);
		}

		public XMLSerializator(Stream stream, Object objectToSerialize)
			: this((string)null, objectToSerialize)
		{
			_stream = stream;
		}

		public void Serialize()
		{
			Serialize(_objectToSerialize);
		}

		public void Serialize(Object objectToSerialize)
		{
			Stream stream = null;
			Lock();
			try
			{
				// A stream passed to the constructor is closed in the finally block, so it serves
				// a single call.
				stream = _stream ?? new BelrilixFileStream(_fileName, FileModeEx.OpenAlways, FileAccessEx.Write, FileShareEx.Read);
				var settings = new XmlWriterSettings
				{
					ConformanceLevel = ConformanceLevel.Document,
					Indent = true
				};
				var writer = XmlWriter.Create(stream, settings);

				try
				{
					// Truncates the reused or opened file so that shorter output leaves no stale
					// tail from earlier content.
					stream.SetLength(0);
					_serializer.Serialize(writer, objectToSerialize);
					_fileSize = stream.Length;
				}
				finally
				{
					writer.Close();
				}
			}
			finally
			{
				try
				{
					if (stream != null)
						stream.Close();
				}
				finally
				{
					Unlock();
				}
			}
		}

		/// <summary>
		/// Returns null for an empty source and for any failure, such as a missing file or
		/// malformed XML; FileSize changes only when the source is non-empty.
		/// </summary>
		public Object Deserialize()
		{
			Stream stream = null;
			Lock();
			try
			{
				stream = _stream ?? new BelrilixFileStream(_fileName, FileModeEx.OpenExisting, FileAccessEx.Read, FileShareEx.Read);
                if (stream.Length == 0)
                    return null;

				_fileSize = stream.Length;
				var reader = XmlReader.Create(stream);
				try
				{
					return _serializer.Deserialize(reader);
				}
				finally
				{
					reader.Close();
				}
			}
			catch
			{
				return null;
			}
			finally
			{
				try
				{
					if (stream != null)
						stream.Close();
				}
				finally
				{
					Unlock();
				}
			}
		}

		public long FileSize
		{
			get { return _fileSize; }
		}

		private void Lock()
		{
			// Waits up to _lockTimeout milliseconds, and the result of the wait is not used here.
			_mutex.WaitOne(_lockTimeout);
		}

		private void Unlock()
		{
			_mutex.ReleaseMutex();
		}
	}
}
