/*
 * Tile data for training items that adds a training-title flag, a requalification date and
 * trainings text, each with a tooltip string.
 */
using System;

namespace Veldabex.Web.UI.ViewModel.DTO.React
{
    public class ETTileData : TileData
    {
        public Boolean isTrainingTitle { get; set; }
        public Boolean hasReQualification { get; set; }
        public String reQualificationDate { get; set; }
        public String reQualificationDateToolTip { get; set; }
        public String trainings { get; set; }
        public String trainingsToolTip { get; set; }
    }
}
