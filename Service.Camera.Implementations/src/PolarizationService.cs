/*
 * Holds the per-camera polarization state that CameraService fills and reads: the processing tool,
 * the source Mat, the output buffers and the selected mode. LookUpData builds two 511 by 511
 * tables once, in its static constructor. The first PolarizationService constructor triggers that
 * build by reading the tables' first elements.
 */
using OpenCvSharp;
using Service.Core.Types.Camera;
using System;

namespace Service.Camera.Implementations
{
    public class PolarizationService
    {
        public PolarizedImageTool PolarizationTool { get; }
        /// <summary>
        /// A field, not a property, so CameraService can pass it by ref to CalcStokes and Split.
        /// </summary>
        public Mat SrcImage;
        public byte[] CvtImage;
        public byte[] Image_0;
        public byte[] Image_45;
        public byte[] Image_90;
        public byte[] Image_135;
        public uint Output_bufferSize;

        public PolarizedImageProcessingMode PolarizedProcessingMode;

        /// <summary>
        /// aop[0,0] is 0.5*atan2(-255,-255), about -1.178, and dolp[0,0] is about 360.6. Neither
        /// cache stays zero after the first constructor, so later constructors skip the reads.
        /// </summary>
        private static double tempAop = 0;
        private static double tempDop = 0;

        public PolarizationService()
        {
            if (tempAop == 0)
                tempAop = LookUpData.aop[0, 0];
            if (tempDop == 0)
                tempDop = LookUpData.dolp[0, 0];

            PolarizationTool = new PolarizedImageTool();
            SrcImage = null;
            CvtImage = null;
            Image_0 = null;
            Image_45 = null;
            Image_90 = null;
            Image_135 = null;

            Output_bufferSize = 0;
            PolarizedProcessingMode = PolarizedImageProcessingMode.None;
        }
    }

    public static class LookUpData
    {
        public static double[,] aop;
        public static double[,] dolp;
     
        static LookUpData() {
            aop = new double[511, 511];
            dolp = new double[511, 511];
            
            CreateAopLut();
            CreateDolpLut();    
        }

        private static void CreateAopLut()
        {
            int x, y;
            int DISP_SIZE = 511;

            // ragMap = 0.5 * Math.atan2(ragDistY1, ragDistX1)
            double ragMap = 0, ragDistY1 = 0;

            // Index 255 is the centre, so offsets run from -255 to 255, and the first index gives
            // the atan2 numerator. For example, aop[510,255] = 0.5*atan2(255,0) = π/4, and all
            // values lie in (-π/2, π/2].
            for (x = 0; x < DISP_SIZE; x++) {
                ragDistY1 = x - 255;
                for (y = 0; y < DISP_SIZE; y++) {
                    ragMap = 0.5 * Math.Atan2(ragDistY1, y - 255);
                    aop[x, y] = ragMap;
                }
            }
        }

        private static void CreateDolpLut()
        {
            int DISP_SIZE = 511;

            int x, y;
            double distX  =0, distY =0;
            
            for (x = 0; x < DISP_SIZE; x++) {
                distY = x - 255;
                for (y = 0; y < DISP_SIZE; y++) {
                    distX = y - 255;
                    // Each entry is the distance from the centre cell. For example, dolp[258,259]:
                    // x=258 gives distY 3, y=259 gives distX 4, and sqrt(9+16) = 5.
                    dolp[x, y] = Math.Sqrt(distX*distX + distY* distY);
                }
            }
        }
    }
}
