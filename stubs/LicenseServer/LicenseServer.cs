// Stand-in for the licence and store server. It refuses every licence key and answers every
// purchase as unpaid, so the program stays in its trial: nothing is ever unlocked.
namespace LicenseServer
{
    public enum PaymentStatus
    {
        Paid,
        Unpaid
    }

    public class ActivationAnswer
    {
        public ActivationAnswer(string message)
        {
            Message = message;
        }

        /// <summary>The server's own explanation, shown to the user as it is.</summary>
        public string Message { get; }
    }

    public static class LicenseService
    {
        /// <summary>Asks the server to activate a licence key on this computer.</summary>
        public static ActivationAnswer Activate(string licenseKey, string computerID)
            => new ActivationAnswer("This licence key was not accepted.");
    }

    public static class StoreService
    {
        /// <summary>Asks the store whether the purchase of the product was paid.</summary>
        public static PaymentStatus PaymentStatus(string productID, string computerID) => LicenseServer.PaymentStatus.Unpaid;
    }
}
