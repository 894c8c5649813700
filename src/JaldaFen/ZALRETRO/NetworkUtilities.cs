/*
 * Packs match attributes into a match name string and reads them back, and defines peer identity
 * records for Unity networking, iOS and AI peers. The packed form is the match name, then &&, then
 * key||value&& for each attribute; UnpackMatchInfo splits on && and rebuilds keys that themselves
 * hold a delimiter. Peer data travels as the bare unique identifier, and each PeerInfo subclass
 * matches only its own type, checking its own fields along with the identifier.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.Networking;
 
namespace JaldaFen.ZALRETRO
{
	public static class NetworkUtils
	{
		static string kPackKeyDelimiter = "||";
		static string kPackAttrDelimiter = "&&";
		
		/// <summary>
		/// Example: name "M" with [("a",3),("b",5)] gives
		/// "M&amp;&amp;a||3&amp;&amp;b||5&amp;&amp;"; an empty list gives "M&amp;&amp;".
		/// </summary>
		public static string PackMatchRequest(string matchName, List<KeyValuePair<string,long>> matchAttributes)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			foreach (KeyValuePair<string,long> match in matchAttributes) 
			{
				sb.Append(match.Key);
				sb.Append(kPackKeyDelimiter);
				sb.Append(match.Value);
				sb.Append(kPackAttrDelimiter);
			}
			return matchName + kPackAttrDelimiter + sb;
		}
		
		public static Dictionary<string,long> UnpackMatchInfo(UnityEngine.Networking.Match.MatchInfoSnapshot matchInfo)
		{
			// Only logs; parsing of the name still goes ahead.
			if(matchInfo.matchAttributes!=null && matchInfo.matchAttributes.Count>0)
			{
				Debug.LogError("Match Attributes have been implemented!, Stop using this!");
			}

			Dictionary<string,long> atts = new Dictionary<string,long>();
			
			// A name with no && yields an empty dictionary, without even the match name.
			if (matchInfo.name.IndexOf(kPackAttrDelimiter)!=-1)
			{
				// RemoveEmptyEntries drops the empty part after the final &&, so "M&&a||3&&" gives
				// ["M","a||3"].
				string[] fullInfo = matchInfo.name.Split(new string[] { kPackAttrDelimiter }, System.StringSplitOptions.RemoveEmptyEntries);
				
				// The first part, the match name, is kept as a key with value 0.
				atts.Add(fullInfo[0], 0);
				string key = string.Empty;
				// long.Parse throws if the text after a part's last || is not a whole number.
				for (int i=1; i<fullInfo.Length; ++i) 
				{
					// A key (a device name, which the player chooses) may hold either delimiter: its
					// value follows the last ||, and a part with no || is the start of the next key.
					int valueAt = fullInfo[i].LastIndexOf(kPackKeyDelimiter);
					// Example: key "x&&y" with value 2 packs as "x&&y||2&&" and splits into "x"
					// and "y||2"; "x&&" is carried here and joined to "y", giving "x&&y" = 2.
					if (valueAt < 0)
					{
						key += fullInfo[i] + kPackAttrDelimiter;
						continue;
					}
					
					// A key met again, such as a device named like the match, takes the later value.
					atts[key + fullInfo[i].Substring(0, valueAt)] = long.Parse( fullInfo[i].Substring(valueAt + kPackKeyDelimiter.Length) );
					// Text left in key when the loop ends, as with a name "A&&B", is not added.
					key = string.Empty;
				}
			}

			return atts;
		}

		/// <summary>
		/// Only the unique identifier is packed; subclass fields such as networkID or seed are not.
		/// </summary>
		public static string PackPeerInfoData(PeerInfo peerInfo, string UniqueIdentifier)
		{
			return peerInfo.uniqueIdentifier;
		}

		/// <summary>
		/// Fills the caller's instance and returns it, so the caller picks the PeerInfo subclass.
		/// </summary>
		public static PeerInfo UnpackPeerInfoData(string packedInfo, PeerInfo newInfo)
		{
			newInfo.uniqueIdentifier = packedInfo;
			return newInfo;
		}
	}

	public abstract class PeerInfo
	{
		private string _uniqueIdentifier;
 
		public string uniqueIdentifier
		{
			get
			{
				return _uniqueIdentifier;
			}
			set
			{
				_uniqueIdentifier = value;
			}
		}

		public virtual bool CheckEquals(PeerInfo comparisonInfo)
		{
			// Plain string equality, so two null identifiers compare equal.
			return comparisonInfo.uniqueIdentifier == _uniqueIdentifier;
		}
	}



	public class PeerInfoUnity : PeerInfo
	{
		private UnityEngine.Networking.Types.NetworkID _networkID;
 
		private UnityEngine.Networking.Types.NodeID _nodeID;

		public UnityEngine.Networking.Types.NetworkID networkID
		{
			get
			{
				return _networkID;
			}
			set
			{
				_networkID = value;
			}
		}

		public UnityEngine.Networking.Types.NodeID nodeID
		{
			get
			{
				return _nodeID;
			}
			set
			{
				_nodeID = value;
			}
		}

		/// <summary>
		/// Matches only another PeerInfoUnity with the same networkID and identifier; nodeID is not
		/// compared.
		/// </summary>
		public override bool CheckEquals(PeerInfo comparisonInfo)
		{
			if(comparisonInfo==null)
				return false;
			
			var info = comparisonInfo as PeerInfoUnity;
			if(info==null)
				return false;
			
			return info.networkID == _networkID &&
			base.CheckEquals(comparisonInfo);
		}
	}

	public class PeerInfoiOS : PeerInfo
	{
		public override bool CheckEquals(PeerInfo comparisonInfo)
		{
			if(comparisonInfo==null)
				return false;
			
			var info = comparisonInfo as PeerInfoiOS;
			if(info==null)
				return false;
			
			return base.CheckEquals(comparisonInfo);
		}
	}

	public class PeerInfoAI : PeerInfo
	{
		private int _seed;

		public int seed
		{
			get
			{
				return _seed;
			}
			set
			{
				_seed = value;
			}
		}

		/// <summary>
		/// Equal only to another PeerInfoAI with the same seed and identifier.
		/// </summary>
		public override bool CheckEquals(PeerInfo comparisonInfo)
		{
			if(comparisonInfo==null)
				return false;
			
			var info = comparisonInfo as PeerInfoAI;
			if(info==null)
				return false;

			return info.seed == _seed &&
			base.CheckEquals(comparisonInfo);
		}
	}
}
