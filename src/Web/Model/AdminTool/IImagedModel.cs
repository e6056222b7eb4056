using System;
using System.Runtime.InteropServices;

namespace Veldabex.Web.Model.AdminTool
{
    /// <summary>
    /// A model that carries an image (the id of its image file).
    /// </summary>
    [ComVisible(true)]
    public interface IImagedModel
    {
        Guid? ImageFileId { get; set; }
    }
}
