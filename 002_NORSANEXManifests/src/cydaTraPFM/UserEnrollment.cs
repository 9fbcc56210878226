/*
 * Holds a setting's user-enrollment mode and behavior. It is read either from a manifest fragment
 * or from the YAML model, and written back as a fragment under pfmx_mode and pfmx_behavior. Both
 * constructors look up the mode text in SharedIPad.ModeStringsMap. A spelling the map lacks
 * becomes null rather than an error.
 */
using System.Collections.Generic;
using NORSANEX.Manifests.Extensions;

namespace NORSANEX.Manifests.cydaTraPFM
{
	/// <summary>
	/// How a setting behaves under user enrollment. The mode uses the same spellings as the
	/// shared-iPad mode; a default instance has every property null.
	/// </summary>
	public struct UserEnrollment : System.IEquatable<UserEnrollment>
	{
		public SharedIPad.Modes? Mode { get; }
		public string Behavior { get; }

		// Parsing constructor
		public UserEnrollment(Dictionary<string, object> pfmFragment)
		{
			// A value that is not a string, null included, fails the pattern, so Mode takes the
			// else branch and stays null.
			if(pfmFragment.Get("pfmx_mode") is string modeString
				&& SharedIPad.ModeStringsMap.TryGetValue(modeString, out var parsedMode))
			{
				Mode = parsedMode;
			}
			else
			{
				Mode = null;
			}

			// The as cast yields null for any value that is not a string.
			Behavior = pfmFragment.Get("pfmx_behavior") as string;
		}

		public UserEnrollment(NORSANEX.Manifests.AppleYAML.UserEnrollment yamlUserEnrollment)
		{
			if(yamlUserEnrollment.Mode != null
				&& SharedIPad.ModeStringsMap.TryGetValue(yamlUserEnrollment.Mode, out var parsedMode))
			{
				Mode = parsedMode;
			}
			else
			{
				Mode = null;
			}

			Behavior = yamlUserEnrollment.Behavior;
		}

		#region IEquatable
		public bool Equals(UserEnrollment other) =>
			Mode == other.Mode &&
			Behavior == other.Behavior;

		public override bool Equals(object obj) => obj is UserEnrollment && Equals((UserEnrollment)obj);
		/// <summary>
		/// The tuple hash uses the same two fields as Equals, so equal values always hash alike.
		/// </summary>
		public override int GetHashCode() => (Mode, Behavior).GetHashCode();

		public static bool operator ==(UserEnrollment lhs, UserEnrollment rhs) => lhs.Equals(rhs);
		public static bool operator !=(UserEnrollment lhs, UserEnrollment rhs) => !lhs.Equals(rhs);
		#endregion

		public Dictionary<string, object> AsDictionary()
		{
			var pfmFragment = new Dictionary<string, object>();

			// When Mode is null, null is passed in place of a raw value.
			pfmFragment.Set("pfmx_mode", Mode?.RawValue());
			pfmFragment.Set("pfmx_behavior", Behavior);

			return pfmFragment;
		}
	}
}
