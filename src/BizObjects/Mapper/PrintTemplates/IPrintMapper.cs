namespace Veldabex.BizObjects.Mapper.PrintTemplates
{
    /// <summary>
    /// Maps a source object to the model of a print template.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public interface IPrintMapper
    {
        /// <summary>
        /// Code name of the print template the model is meant for
        /// </summary>
        string TemplateCodeName { get; }

        /// <summary>
        /// Maps the source to the print model; null when the source is not of the expected type.
        /// </summary>
        object Map<TSource>(TSource source);
    }
}
