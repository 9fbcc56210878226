namespace CydaTra.Shared.Operations;

/// <summary>
/// A running or finished toolkit operation as the operation observer lists it. The state is read
/// from the operation at Refresh and kept after ReleaseOperation.
/// </summary>
public interface IOperationItem
{
	object RepresentedObject { get; }

	string DeviceUDID { get; }

	/// <summary>
	/// An operation tied to no device is counted but not listed.
	/// </summary>
	bool Hidden { get; }

	bool Running { get; }

	string[] DestinationFilenames { get; }

	string DestinationPath { get; }

	bool HasFiles { get; }

	void Refresh();

	void ReleaseOperation();
}
