namespace Veldabex.Core.DTO.TasPlayer
{
    /// <summary>
    /// These are interface parameters, so renumbering members changes what the other side receives.
    /// </summary>
    public enum TestSessionMode
    {
        /// <summary>
        /// interface parameter
        /// </summary>
        Exercise = 0,
        /// <summary>
        /// interface parameter
        /// </summary>
        Exam = 1,
        /// <summary>
        /// interface parameter
        /// </summary>
        Poll = 2,
        /// <summary>
        /// interface parameter
        /// </summary>
        Feedback = 3
    }
}
