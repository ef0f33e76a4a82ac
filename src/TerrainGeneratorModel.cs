/*
 * Holds a settable rectangle width and height, each defaulting to 4 when the constructor gets no
 * argument.
 */
namespace Dallatix.TerrainGeneration
{
    public class TerrainGeneratorModel
    {
        public TerrainGeneratorModel(double rectWidth_ = 4, double rectHeight_ = 4)
        {
            rectWidth = rectWidth_;
            rectHeight = rectHeight_;
        }

        public double rectWidth { get; set; }
        public double rectHeight { get; set; }
    }
}
