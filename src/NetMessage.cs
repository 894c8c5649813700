/*
 * Wraps NetData readers and writers as ZALRETRO messages. SendMessage begins every payload with
 * the subtype as a single byte. Its Add calls append values, and Send passes the bytes and message
 * type to ZALRETRO.SendMessage. RecievedMessage reads that first byte in its constructor, so
 * callers' Next calls begin at the first value after the subtype, in the sender's order.
 */
using System;
using JaldaFen.ZALRETRO;
using UnityEngine;

/// <summary>
/// Basic ZALRETRO Wrapper for Unity.
/// </summary>
public class NetMessage {
	public class SendMessage {
		//***********************************************************Public Fields:
		public NetData.WriteData	_data;
		
		/// <summary>
		/// The default Game type is always replaced by the constructor argument.
		/// </summary>
		public ZALRETRO.MessageType		_type = ZALRETRO.MessageType.Game;

		//***********************************************************Public Methods:
		public SendMessage (ZALRETRO.MessageType messageType, Multiplayer.MessageSubType messageSubType, int startCapacity = NetData.WriteData.DEFAULT_CAPACITY) {
			_type = messageType;
			_data = new NetData.WriteData(startCapacity);
			// The subtype byte must come first, because RecievedMessage consumes it before any
			// other read.
			_data.Add((byte)messageSubType);
		}

		public int	Size {
			get {
				return _data.Size;
			}
		}

		public void Send () {
			// Bytes copies the buffer, so Add calls after Send do not change the message already
			// handed off.
			ZALRETRO.SendMessage(new Message(_type, _data.Bytes, 0), false);
		}

		//------------------------------warpper methods:
		public void Add (byte byteValue) {
	        _data.Add(byteValue);
	    }
	    
	    public void	Add (int intValue) {
	        _data.Add(intValue);
	    }
	    
	    public void	Add (float floatValue) {
	        _data.Add(floatValue);
	    }

	    public void	Add (Vector2 vecValue) {
	        _data.Add(vecValue);
	    }

	    public void	Add (Vector3 vecValue) {
	        _data.Add(vecValue);
	    }

	    public void Add (Quaternion quatValue) {
	        _data.Add(quatValue);
	    }

	    public void	Add (string stringValue) {
	        _data.Add(stringValue);
	    }

	    public void	Add (NetData.WriteData dataValue) {
	        _data.Add(dataValue);
	    }

	    public void	Add (bool boolValue) {
	        _data.Add(boolValue);
	    }

	    public void Add (JaldaFen.Fixed fixedValue) {
		   _data.Add(fixedValue);
	    }

	    public void Add (JaldaFen.Fixed2 fixedValue) {
		  _data.Add(fixedValue);
	    }

	    public void Add (JaldaFen.Fixed3 fixedValue) {
		    _data.Add(fixedValue);
	    }

	    public void	Add (JaldaFen.FixedQuat fixedValue) {
		  _data.Add(fixedValue);
	    }

		public override string ToString () {
			return string.Format("[SendMessage: Type={0}, Data={1}]",
				_type,
				ByteArrayToString(_data.Bytes));
		}
		private static string ByteArrayToString (byte[] ba) {
		   // BitConverter.ToString yields "0A-FF". Removing the dashes gives "0AFF", the same form
		   // as NetData's hex output.
		   return BitConverter.ToString(ba).Replace("-", string.Empty);
		}
	}

	//***********************************************************Subtypes:
	public class RecievedMessage {
		/// <summary>
		/// Remains None (0) when the content is empty or the first byte is out of range.
		/// </summary>
		private Multiplayer.MessageSubType	_subtype;

		private NetData.ReadData _data;
		
		private ZALRETRO.MessageType		_type = ZALRETRO.MessageType.Game;

		/// <summary>
		/// The number of subtype names, computed on the first received message and reused
		/// afterwards.
		/// </summary>
		private static int			__numMessageSubTypes = 0;

		//***********************************************************Public Methods:
		public RecievedMessage (Message message) {
			_type = message.type;
			_data = new NetData.ReadData(message.content);

			byte messageSubType = 0;
			if (NextByte(out messageSubType)) {
				if (__numMessageSubTypes == 0) {
					__numMessageSubTypes = Enum.GetNames(typeof(Multiplayer.MessageSubType)).Length;
				}
				// With 11 names (None through Sync), bytes 0 to 10 are accepted and 11 or more
				// leave SubType as None.
				if (messageSubType < __numMessageSubTypes) {
					_subtype = (Multiplayer.MessageSubType)messageSubType;
				}
			}
		}

		public ZALRETRO.MessageType		Type {
			get {
				return _type;
			}
		}
		public Multiplayer.MessageSubType	SubType {
			get {
				return _subtype;
			}
		}
		/// <summary>
		/// This is the same reader the Next methods use, so reading through it advances the shared
		/// cursor.
		/// </summary>
		public NetData.ReadData		Data {
			get {
				return _data;
			}
		}

		//------------------------------warpper methods:
		public bool NextByte (out byte byteValue) {
			return _data.NextByte(out byteValue);
		}
	    
		public bool NextInteger (out int intValue) {
			return _data.NextInteger(out intValue);
		}
	    
		public bool NextFloat (out float floatValue) {
			return _data.NextFloat(out floatValue);
		}

		public bool NextVector2 (out Vector2 vecValue) {
			return _data.NextVector2(out vecValue);
		}

		public bool NextVector3 (out Vector3 vecValue) {
			return _data.NextVector3(out vecValue);
		}

		public bool NextQuaternion(out Quaternion quatValue) {
			return _data.NextQuaternion(out quatValue);
		}

	    public bool NextString (out string stringValue) {
			return _data.NextString(out stringValue);
	    }

	    public bool NextData (out NetData.ReadData dataValue) {
			return _data.NextData(out dataValue);
	    }

	    public bool NextBool (out bool boolValue) {
			return _data.NextBool(out boolValue);
		}

		public bool NextFixed (out JaldaFen.Fixed fixedValue) {
			return _data.NextFixed(out fixedValue);
		}

		public bool NextFixed2 (out JaldaFen.Fixed2 fixedValue) {
			return _data.NextFixed2(out fixedValue);
		}

		public bool NextFixed3 (out JaldaFen.Fixed3 fixedValue) {
			return _data.NextFixed3(out fixedValue);
		}

		public bool NextFixedQuat (out JaldaFen.FixedQuat fixedValue) {
			return _data.NextFixedQuat(out fixedValue);
		}

		public override string ToString ()
		{
			// Data prints the whole byte array, including the subtype byte, whatever the current
			// cursor position.
			return string.Format ("[RecievedMessage: Type={0}, SubType={1}, Data={2}]", Type, SubType, Data);
		}


	}
}
