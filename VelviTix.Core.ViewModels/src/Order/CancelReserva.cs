/*
 * Carries OrderId and FulfilmentId as plain strings with no validation.
 */
namespace VelviTix.Core.ViewModels.Order
{
    public class CancelReserva
    {
        public string OrderId { get; set; }

        public string FulfilmentId { get; set; }
    }
}
