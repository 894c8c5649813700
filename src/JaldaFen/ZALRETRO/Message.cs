using UnityEngine;
using System;
 
namespace JaldaFen.ZALRETRO
{
	/// <summary>
	/// A network message: a type plus an optional byte payload, told apart from other messages by
	/// id alone.
	/// </summary>
	public struct Message
	{
		public Message(ZALRETRO.MessageType type, byte[] content, int receivedID=0)
		{
			// A zero id means a new message, so its id is the next of a count that starts at the
			// clock ticks cut to 32 bits, and no two messages share one; UnSerialize passes no
			// id, so a read-back message gets a fresh id, not the sender's.
			_id = receivedID == 0 ? System.Threading.Interlocked.Increment(ref __lastID) : receivedID;
			_type = type;
			_content = content;
			_contentSize = content == null ? 0 : content.Length;
		}


		private static int __lastID = (int)DateTime.Now.Ticks;

		private int _id;
		public int id
		{
			get
			{
				 return _id;
			}
		}

		private ZALRETRO.MessageType _type;
		public ZALRETRO.MessageType type
		{
			get
			{
				return _type;
			}
		}


		private byte[] _content;
		public byte[] content
		{
			get
			{
				return _content;
			}
		}

		private int _contentSize;
		public int contentSize
		{
			get
			{
				return _contentSize;
			}
		}

		//================================= CONTROLS ==========================================================================================
		public override bool Equals(object obj)
		{
			// Equality, hash and == all use only the id, so two messages with the same type and
			// content but different ids are unequal.
			if (!(obj is Message))
				return false;
			Message a = (Message)obj;
			return _id == a._id;
		}

		public bool Equals(Message p)
		{
			return _id == p._id;
		}

		public override int GetHashCode()
		{
			return _id;
		}

		public static bool operator ==(Message a, Message b)
		{
			return a._id == b._id;
		}

		public static bool operator !=(Message a, Message b)
		{
			return !(a == b);
		}


		//================================= SER ==========================================================================================
		private static string ByteArrayToString(byte[] ba)
		{
			return BitConverter.ToString(ba).Replace("-", string.Empty);
	 	}


		public byte[] Serialize()
		{
			// Wire layout: 4-byte type in the machine's byte order, then the content bytes; no
			// length or id is sent.
			byte[] typeBytes = BitConverter.GetBytes((int)type); 

			int size = typeBytes.Length + contentSize;
			byte[] allBytes = new byte[size];
			 
			//copy into bytes
			Buffer.BlockCopy(typeBytes, 0, allBytes, 0, typeBytes.Length);

			// Null or empty content gives a 4-byte message holding only the type.
			if(_contentSize>0)
				Buffer.BlockCopy(_content, 0, allBytes, typeBytes.Length, contentSize);
			 
			Debug.Log("[Message] Serialize: " + ToString() + " [" + ByteArrayToString(allBytes) + "]");

			return allBytes;
		}

		public static Message UnSerialize(byte[] bytes)
		{
			//length of int is always 4
			int typeLen = sizeof(int);

			//get the type of object first
			ZALRETRO.MessageType type = (ZALRETRO.MessageType)BitConverter.ToInt32(bytes, 0);
			// Everything after the first 4 bytes is content; a 4-byte input leaves content null
			// with size 0.
			int size = bytes.Length - typeLen;

			//get the content
			byte[] content=null;

			if (size > 0)
			{
				content = new byte[size];
				Buffer.BlockCopy(bytes, typeLen, content, 0, size);
			}
			Message msg = new Message(type, content);
			Debug.Log("[Message] UnSerialize: [" + ByteArrayToString(bytes) + "]" + msg.ToString());
			
			return msg;
		}
	}
}
