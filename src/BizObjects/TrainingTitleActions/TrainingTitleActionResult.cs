using System;

namespace Veldabex.BizObjects.TrainingTitleActions
{
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class TrainingTitleActionResult
    {
        public string Title { get; set; }
        public string Description { get; set; }
    }
}
