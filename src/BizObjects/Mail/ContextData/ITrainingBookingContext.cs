/*
 * Adds training action data and booking details to the mail context: Rooom, both parking strings,
 * overnight stay and media type.
 */
using System.Runtime.InteropServices;
using Veldabex.BizObjects.TrainingActions;

namespace Veldabex.BizObjects.Mail.ContextData
{
    [ComVisible(true)]
    public interface ITrainingBookingContext : ICoordinatedMailContext
    {
        TrainingActionContextData TrainingData { get; }

        string Rooom { get; }

        string HotelParking { get; }

        string OvernightStay { get; }

        string TrainingLocationParking { get; }

        string MediaType { get; }
    }
}
