using NORSANEX;

namespace CydaTra.Shared.Operations;

/// <summary>
/// Legacy operations report only their destination file names, never a destination folder.
/// </summary>
public class LegacyOperationItem : IOperationItem
{
	private LegacyOperation Operation;

	public LegacyOperationItem(LegacyOperation operation)
	{
		Operation = operation;
		DeviceUDID = operation.deviceUID();
		Refresh();
	}

	public object RepresentedObject => Operation;

	public string DeviceUDID { get; }

	public bool Hidden => DeviceUDID == null;

	public bool Running { get; private set; }

	public string[] DestinationFilenames { get; private set; }

	public string DestinationPath => null;

	public bool HasFiles => DestinationFilenames?.Length > 0;

	public void Refresh()
	{
		if (Operation == null)
		{
			return;
		}
		Running = Operation.OperationStatus != LegacyOperation.Status.Finished && Operation.OperationStatus != LegacyOperation.Status.Cancelled;
		DestinationFilenames = Operation.DestinationFilenames;
	}

	public void ReleaseOperation()
	{
		Operation = null;
	}
}
