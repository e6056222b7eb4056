/*
 * Pairs a document's numeric item status with whether reading was confirmed.
 */
namespace Veldabex.Core.DTO
{
    public class DocumentStatusAndReadConfirmationData
    {
        public int ItemStatus { get; set; }
        public bool ReadConfirmation { get; set; }
    }
}
