using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.ThemeImport
{
    [ComVisible(true)]
    public interface IManifestValidator
    {
        /// <summary>
        /// Checks the manifest at the given path. DoValidate tells whether validation applies to
        /// it.
        /// </summary>
        OperationResult ValidateManifest(string manifestFilePath);

        /// <summary>
        /// Checks if a manifest should be validated or not 
        /// </summary>
        bool DoValidate(string manifestFilePath);
    }
}
