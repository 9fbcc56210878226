/*
 * Holds the optional shared-iPad settings (a mode, two channel flags and a list of allowed scopes)
 * as an immutable value. It can be built from a loose string-keyed fragment, where a missing or
 * wrongly typed entry becomes null, or from the AppleYAML form. AsDictionary writes the fragment
 * back under the same four keys. Mode strings are translated through ModeStringsMap in both
 * constructors.
 */
using System.Collections.Generic;
using System.Linq;
using NORSANEX.Manifests.AppleYAML;
using NORSANEX.Manifests.Extensions;

namespace NORSANEX.Manifests.cydaTraPFM
{
	public struct SharedIPad : System.IEquatable<SharedIPad>
	{
		public Modes? Mode { get; }
		public bool? DeviceChannel { get; }
		public bool? UserChannel { get; }
		public string[] AllowedScopes { get; }

		// Parsing constructor
		public SharedIPad(Dictionary<string, object> pfmFragment)
		{
			// The mode must be a string that matches a key exactly, so "Required" or a non-string
			// value leaves Mode null.
			if(pfmFragment.TryGetValue("pfmx_mode", out var modeVal)
				&& modeVal is string modeString
				&& ModeStringsMap.TryGetValue(modeString, out var parsedMode))
			{
				Mode = parsedMode;
			}
			else
			{
				Mode = null;
			}

			if(pfmFragment.TryGetValue("pfmx_device_channel", out var deviceVal)
				&& deviceVal is bool deviceChannel)
			{
				DeviceChannel = deviceChannel;
			}
			else
			{
				DeviceChannel = null;
			}

			if(pfmFragment.TryGetValue("pfmx_user_channel", out var userVal)
				&& userVal is bool userChannel)
			{
				UserChannel = userChannel;
			}
			else
			{
				UserChannel = null;
			}

			if(pfmFragment.TryGetValue("pfmx_allowed_scopes", out var scopesValue)
				&& scopesValue is List<object> scopeList)
			{
				// Non-string entries are dropped, so ["a", 5] yields ["a"].
				AllowedScopes = scopeList.OfType<string>().ToArray();
			}
			else
			{
				AllowedScopes = null;
			}
		}

		#region IEquatable
		public bool Equals(SharedIPad other) =>
			Mode == other.Mode &&
			DeviceChannel == other.DeviceChannel &&
			UserChannel == other.UserChannel &&
			(AllowedScopes == other.AllowedScopes || (AllowedScopes != null && other.AllowedScopes != null && AllowedScopes.SequenceEqual(other.AllowedScopes)));

		public override bool Equals(object obj) => obj is SharedIPad && Equals((SharedIPad)obj);
		/// <summary>
		/// Scopes are left out of the hash, which stays consistent because equal values already
		/// share the other three fields.
		/// </summary>
		public override int GetHashCode() => (Mode, DeviceChannel, UserChannel).GetHashCode();

		public static bool operator ==(SharedIPad lhs, SharedIPad rhs) => lhs.Equals(rhs);
		public static bool operator !=(SharedIPad lhs, SharedIPad rhs) => !lhs.Equals(rhs);
		#endregion

		public Dictionary<string, object> AsDictionary()
		{
			var pfmFragment = new Dictionary<string, object>();


			pfmFragment.Set("pfmx_mode", Mode?.RawValue());
			pfmFragment.Set("pfmx_device_channel", DeviceChannel);
			pfmFragment.Set("pfmx_user_channel", UserChannel);
			// Scopes go back out as List<object>, the same shape the parsing constructor accepts.
			pfmFragment.Set("pfmx_allowed_scopes", AllowedScopes?.ToList<object>());

			return pfmFragment;
		}

		public SharedIPad(NORSANEX.Manifests.AppleYAML.SharedIPad yamlSharedIPad)
		{
			if(yamlSharedIPad.Mode != null)
			{
				// The indexer throws for a mode string with no map entry, where the parsing
				// constructor would give null.
				Mode = ModeStringsMap[yamlSharedIPad.Mode];
			}
			else
			{
				Mode = null;
			}

			DeviceChannel = yamlSharedIPad.DeviceChannel;
			UserChannel = yamlSharedIPad.UserChannel;
			AllowedScopes = yamlSharedIPad.AllowedScopes;
		}

		// MARK: - Modes
		public enum Modes
		{
			Allowed,
			Required,
			Forbidden,
			Ignored
		}
		/// <summary>
		/// Keys are lowercase and matched case-sensitively.
		/// </summary>
		internal static Dictionary<string, Modes> ModeStringsMap = new Dictionary<string, Modes>()
		{
			{ "allowed", Modes.Allowed },
			{ "required", Modes.Required },
			{ "forbidden", Modes.Forbidden },
			{ "ignored", Modes.Ignored }
		};
	}
}
