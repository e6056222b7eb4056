/*
 * Serializable container for several single-user print models; its list is not created here and
 * starts null.
 */
using System;
using System.Collections.Generic;

namespace Veldabex.BizObjects.Model.PrintModels
{
    [Serializable]
    public class GermanIddPrintModel
    {
        public List<SingleUserGermanIddPrintModel> GermanIddPrintModels { get; set; }
    }
}
