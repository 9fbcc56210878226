using System.Linq;
using NORSANEX;

namespace CydaTra.Shared.Operations;

public class CoreOperationItem : IOperationItem
{
	private Operation Operation;

	public CoreOperationItem(Operation operation)
	{
		Operation = operation;
		DeviceUDID = operation.infoForKey("deviceUID").stringValueOr(null);
		Refresh();
	}

	public object RepresentedObject => Operation;

	public string DeviceUDID { get; }

	public bool Hidden => DeviceUDID == null;

	public bool Running { get; private set; }

	public string[] DestinationFilenames { get; private set; }

	public string DestinationPath { get; private set; }

	public bool HasFiles => DestinationFilenames?.Length > 0 || DestinationPath?.Length > 0;

	public void Refresh()
	{
		if (Operation == null)
		{
			return;
		}
		Running = !Operation.finished();
		DestinationFilenames = Operation.destinationFiles().ToArray();
		DestinationPath = Operation.infoForKey("destinationPath").stringValueOr(null);
	}

	public void ReleaseOperation()
	{
		Operation = null;
	}
}
