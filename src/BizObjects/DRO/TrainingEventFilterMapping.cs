using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.DRO
{
    /// <summary>
    /// A row of the training event filters (sp_GetTrainingEventFilters) returned by <see cref="BOTraining.GetAllTrainingEventFiltersDTO"/>;
    /// columns are mapped by name (see <see cref="QueryResult{T}"/>). No caller reads a column of it yet.
    /// </summary>
    [ComVisible(true)]
    public class TrainingEventFilterMapping
    {
    }
}
