using System.Collections.Generic;
using System.Runtime.InteropServices;
using Veldabex.Core.Interfaces;

// ReSharper disable InconsistentNaming

namespace Veldabex.BizObjects.Model.ModelValidator
{
    /// <summary>
    /// Interface for model vaildator.  Used to validate an entity's dependency before deleting.
    /// </summary>
    /// <typeparam name="T">Type for the model to be validated.</typeparam>
    /// <typeparam name="S">Structure implements enumerable type of possible value for dependencies validation.</typeparam>
    [ComVisible(true)]
    // ReSharper disable once TypeParameterCanBeVariant
    public interface IBaseModelValidator<T, S> where T : class where S : struct
    {
        /// <summary>
        /// Returns the dependencies of the given model that are checked before it is deleted.
        /// GetValidationResultsMessage takes this list to build the message.
        /// </summary>
        IList<S> GetDependencyListOnDeletion(T model);

        /// <summary>
        /// 	Returns the validtion result message
        /// </summary>
        /// <param name = "modelDependencies">The model dependencies.</param>
        string GetValidationResultsMessage(IAppUser executingUser, IList<S> modelDependencies);
    }
}
