/*
 * Serializes values into a flat byte list and reads them back in the same order. WriteData appends
 * raw BitConverter bytes in host byte order. Strings go as UTF-16 and nested WriteData as raw
 * bytes, each preceded by an int length. ReadData walks an array with a cursor; each Next method
 * returns false and a default value when the remaining bytes are too few. _AddType writes nothing
 * and _NextTypeIs checks no tag, so no types are stored on the wire and the reader must ask for
 * values in exactly the order they were written.
 */
using System;
using System.Collections.Generic;
using System.Text;
using JaldaFen;
using UnityEngine;

/// <summary>
/// Basic ZALRETRO Wrapper for Unity.
/// </summary>
public static class NetData {

	//***********************************************************Subtypes:
	private enum NetDataType {
		/// <summary>
		/// Passed to _AddType and _NextTypeIs, but neither stores nor compares it, so the call
		/// order is the only guard on the format.
		/// </summary>
		Byte,
		Integer,
		Float,
		Vector2,
		Vector3,
		Quaternion,
		String,
		NetData,
		Boolean,
		Fixed,
		Fixed2,
		Fixed3,
		FixedQuat,
	}

    public class WriteData {
		//***********************************************************Classdef Vars:
		public const int DEFAULT_CAPACITY = 64; 

		//***********************************************************Private Vars:
		private List<byte> _bytes;


		//***********************************************************Public Fields:
		public WriteData (int startCapacity = DEFAULT_CAPACITY) {
			// The capacity only presizes the list; writing past it still works.
			_bytes = new List<byte>(startCapacity);
		}
		public int			Size {
			get {
				return _bytes.Count;
			}
		}

		/// <summary>
		/// ToArray builds a new array on each access, so Add(WriteData) and ToString allocate a
		/// fresh copy.
		/// </summary>
		public byte[]		Bytes {
			get {
				return _bytes.ToArray();
			}
		}


		//***********************************************************Public Methods:
		public void	Add (byte byteValue) {
			_AddType(NetDataType.Byte);
	        _bytes.Add(byteValue);
	    }
	    
	    public void	Add (int intValue) {
			_AddType(NetDataType.Integer);
			// Four bytes in machine order. For example, 5 on a little-endian device becomes 05 00
			// 00 00.
			_bytes.AddRange(BitConverter.GetBytes(intValue));
	    }
	    
	    public void	Add (float floatValue) {
			_AddType(NetDataType.Float);
			_bytes.AddRange(BitConverter.GetBytes(floatValue));
	    }

	    public void	Add (Vector2 vecValue) {
			_AddType(NetDataType.Vector2);
			// Composite values are written as consecutive floats, 8 bytes for a Vector2.
			// Quaternions are written as x, y, z, then w.
			Add(vecValue.x);
			Add(vecValue.y);
	    }

	    public void	Add (Vector3 vecValue) {
			_AddType(NetDataType.Vector3);
			Add(vecValue.x);
			Add(vecValue.y);
			Add(vecValue.z);
	    }

	    public void	Add (Quaternion quatValue) {
			_AddType(NetDataType.Quaternion);
			Add(quatValue.x);
			Add(quatValue.y);
			Add(quatValue.z);
			Add(quatValue.w);
	    }

	    public void	Add (string stringValue) {
			_AddType(NetDataType.String);
			if (stringValue != null) {
				// Example: "AB" encodes to 4 bytes, 41 00 42 00, preceded by the int 4. A null
				// string writes only length 0, which NextString rejects, so it reads back as a
				// failure with an empty string.
				byte[] dataBytes = Encoding.Unicode.GetBytes(stringValue);
				Add(dataBytes.Length);
				_bytes.AddRange(dataBytes);
			} else {
				Add(0);
			}
	    }

	    /// <summary>
	    /// Only the child's byte count and bytes are written, and the reader returns them as a
	    /// slice through NextData.
	    /// </summary>
	    public void	Add (WriteData dataValue) {
			_AddType(NetDataType.NetData);
			byte[] dataBytes = dataValue.Bytes;
			Add(dataBytes.Length);
			_bytes.AddRange(dataBytes);
	    }

	    public void	Add (bool boolValue) {
			_AddType(NetDataType.Boolean);
			// Stored as one byte, 1 or 0. NextBool treats any nonzero byte as true.
			Add((byte)((boolValue) ? 1 : 0));
	    }

	    public void	Add (Fixed fixedValue) {
			_AddType(NetDataType.Fixed);
	        // NextFixed reads this back as 8 bytes through ToInt64, so the raw value must stay 8
	        // bytes wide.
	        _bytes.AddRange(BitConverter.GetBytes(fixedValue.RawValue));
	    }

	    public void Add (Fixed2 fixedValue) {
			_AddType(NetDataType.Fixed2);
			Add(fixedValue.x);
			Add(fixedValue.y);
	    }

	    public void Add (Fixed3 fixedValue) {
			_AddType(NetDataType.Fixed3);
			Add(fixedValue.x);
			Add(fixedValue.y);
			Add(fixedValue.z);
	    }

	    public void Add (FixedQuat quatValue) {
			_AddType(NetDataType.FixedQuat);
			Add(quatValue.x);
			Add(quatValue.y);
			Add(quatValue.z);
			Add(quatValue.w);
	    }

	    //***********************************************************Private Methods:
	    private void _AddType (NetDataType dataType) {
	    }

	
		//***********************************************************Overrides:
		public override string ToString () {
			if (_bytes != null) {
				// Size and Bytes are read separately, and Bytes is a new copy that is
				// hex-formatted with _HexString.
				return string.Format("[WriteData: Size={0}, Bytes={1}]", Size.ToString(), Bytes._HexString());
			}
			return string.Format("[WriteData: Size=0, Bytes=null]");
		}
	}


    public class ReadData {
		//***********************************************************Private Vars:
		private byte[]	_bytes;

		/// <summary>
		/// Cursor into _bytes. _lastIndex is the exclusive end; for a nested reader it is the
		/// slice's start plus its length within the shared array.
		/// </summary>
		private int		_index;

		private int		_lastIndex;
		

		//***********************************************************Public Methods:
		public ReadData (byte[] bytes) {
			_bytes = bytes;
			_index = 0;
			_lastIndex = (bytes != null) ? bytes.Length : 0;
		}

		/// <summary>
		/// Used by NextData to make a child reader over the parent's array without copying, limited
		/// to the given slice.
		/// </summary>
		private ReadData (byte[] bytes, int bytesLength, int index) {
			_bytes = bytes;
			_index = index;
			_lastIndex = _index + bytesLength;
		}

		public bool NextByte (out byte byteValue) {
			// Bounds are checked against _lastIndex, not the array length, so a nested reader
			// cannot read past its slice.
			if (_NextTypeIs(NetDataType.Byte) && _index + 1 <= _lastIndex) {
				byteValue = _bytes[_index];
				_index++;
				return true;
			} else {
				byteValue = 0; 
			}
			return false;
		}
	    
		public bool NextInteger (out int intValue) {
			if (_NextTypeIs(NetDataType.Integer) && _index + 4 <= _lastIndex) {
				intValue = BitConverter.ToInt32(_bytes, _index);
				_index += 4;
				return true;
			} else {
				intValue = 0;
			}
			return false;
		}
	    
		public bool NextFloat (out float floatValue) {
			if (_NextTypeIs(NetDataType.Float) && _index + 4 <= _lastIndex) {
				floatValue = BitConverter.ToSingle(_bytes, _index);
				_index += 4;
				return true;
			} else {
				floatValue = 0;
			}
			return false;
		}

		public bool NextVector2 (out Vector2 vecValue) {
			// Each component is checked on its own. If a later float fails, the cursor stays past
			// the components already read.
			if (_NextTypeIs(NetDataType.Vector2) && NextFloat(out float x) && NextFloat(out float y)) {
				vecValue = new Vector2(x, y);
				return true;
			}
			vecValue = Vector2.zero;
			return false;
		}

		public bool NextVector3 (out Vector3 vecValue) {
			if (_NextTypeIs(NetDataType.Vector3) && NextFloat(out float x) && NextFloat(out float y) && NextFloat(out float z)) {
				vecValue = new Vector3(x, y, z);
				return true;
			}
			vecValue = Vector3.zero;
			return false;
		}

		public bool NextQuaternion (out Quaternion quatValue) {
			if (_NextTypeIs(NetDataType.Quaternion) && NextFloat(out float x) && NextFloat(out float y) && NextFloat(out float z) && NextFloat(out float w)) {
				quatValue = new Quaternion(x, y, z, w);
				return true;
			}
			quatValue = Quaternion.identity;
			return false;
		}

	    public bool NextString (out string stringValue) {
			if (_NextTypeIs(NetDataType.String)) {
	            int stringLength = 0;
				// A zero or negative length fails, but the cursor has already moved past the
				// length integer.
				if (NextInteger(out stringLength) && 0 < stringLength && _index + stringLength <= _lastIndex) {
					stringValue = Encoding.Unicode.GetString(_bytes, _index, stringLength);
					_index += stringLength;
					return true;
				}
	        }
	        stringValue = string.Empty;
	        return false;
	    }

	    public bool NextData (out ReadData dataValue) {
			if (_NextTypeIs(NetDataType.NetData)) {
	            int dataLength = 0;
				if (NextInteger(out dataLength) && 0 < dataLength && _index + dataLength <= _lastIndex) {
					// The child shares the parent's array, and the parent cursor skips the whole
					// slice.
					dataValue = new ReadData(_bytes, dataLength, _index);
					_index += dataLength;
					return true;
				}
	        }
	        dataValue = null;
	        return false;
	    }

	    public bool NextBool (out bool boolValue) {
			if (_NextTypeIs(NetDataType.Boolean) && _index + 1 <= _lastIndex) {
				boolValue = (0 != _bytes[_index]);
				_index++;
				return true;
			} else {
				boolValue = false; 
			}
			return false;
		}
	    
		public bool NextFixed (out Fixed fixedValue) {
			if (_NextTypeIs(NetDataType.Fixed) && _index + 8 <= _lastIndex) {
				// Rebuilds the Fixed from its 8-byte raw value, the same width
				// WriteData.Add(Fixed) writes.
				fixedValue = Fixed.FromRaw(BitConverter.ToInt64(_bytes, _index));
				_index += 8;
				return true;
			} else {
				fixedValue = Fixed.Zero;
			}
			return false;
		}

		public bool NextFixed2 (out Fixed2 fixedValue) {
			if (_NextTypeIs(NetDataType.Fixed2) && NextFixed(out Fixed x) && NextFixed(out Fixed y)) {
				fixedValue = new Fixed2(x, y);
				return true;
			}
			fixedValue = Fixed2.zero;
			return false;
		}

		public bool NextFixed3 (out Fixed3 fixedValue) {
			if (_NextTypeIs(NetDataType.Fixed3) && NextFixed(out Fixed x) && NextFixed(out Fixed y) && NextFixed(out Fixed z)) {
				fixedValue = new Fixed3(x, y, z);
				return true;
			}
			fixedValue = Fixed3.zero;
			return false;
		}

		public bool NextFixedQuat(out FixedQuat fixedValue) {
			// Same as the other composites: a failure partway leaves the cursor after the parts
			// already read, and the result is identity.
			if (_NextTypeIs(NetDataType.FixedQuat)) {
				Fixed x = Fixed.Zero;
				if (NextFixed(out x)) {
					Fixed y = Fixed.Zero;
					if (NextFixed(out y)) {
						Fixed z = Fixed.Zero;
						if (NextFixed(out z)) {
							Fixed w = Fixed.Zero;
							if (NextFixed(out w)) {
								fixedValue = new FixedQuat(x, y, z, w);
								return true;
							}
						}
					}
				}
			}
			fixedValue = FixedQuat.identity;
			return false;
		}


	    //***********************************************************Private Methods:
		private bool _NextTypeIs (NetDataType nextType) {
			// Only checks that the array exists and at least one byte remains. The requested type
			// is never inspected.
			if (_bytes != null) {
				return (_index < _lastIndex);
			}
			return false;
		}

		//***********************************************************Overrides:
		public override string ToString () {
			if (_bytes != null) {
				return string.Format("[ReadData: Size={0}, Bytes={1}]", _bytes.Length.ToString(), _bytes._HexString());
			}
			return string.Format("[ReadData: Size=0, Bytes=null]");
		}

	}

	//***********************************************************static Util Fields:

	private static string _HexString (this byte[] bytes) {
		// Uppercase two-digit hex with no separators. For example, {0x0A, 0xFF} becomes "0AFF".
		if (bytes == null || bytes.Length == 0) {
			return string.Empty;
		}
		StringBuilder builder = new StringBuilder();
		foreach (byte dataByte in bytes) {
			builder.Append(dataByte.ToString("x2").ToUpper());
		}
		return builder.ToString();
	}

}
