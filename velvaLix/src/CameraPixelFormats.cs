namespace velvaLix
{
    /// <summary>
    /// 카메라의 PixelFormat 관련된 정보들
    /// </summary>
    public static class CameraPixelFormats
    {
        /// <summary>
        /// Unpacked mono formats at 8, 10 and 12 bits per pixel.
        /// </summary>
        public const string Mono8 = "Mono8";
        public const string Mono10 = "Mono10";
        public const string Mono12 = "Mono12";

        /// <summary>
        /// The Packed variants are separate names from the unpacked ones of the same bit depth.
        /// </summary>
        public const string Mono10Packed = "Mono10Packed";
        public const string Mono12Packed = "Mono12Packed";

        /// <summary>
        /// Each Bayer order repeats the same five depths: 8, 10, 12, 10Packed and 12Packed.
        /// </summary>
        public const string BayerBG8 = "BayerBG8";
        public const string BayerBG10 = "BayerBG10";
        public const string BayerBG12 = "BayerBG12";

        public const string BayerBG10Packed = "BayerBG10Packed";
        public const string BayerBG12Packed = "BayerBG12Packed";

        public const string BayerGB8 = "BayerGB8";
        public const string BayerGB10 = "BayerGB10";
        public const string BayerGB12 = "BayerGB12";

        public const string BayerGB10Packed = "BayerGB10Packed";
        public const string BayerGB12Packed = "BayerGB12Packed";

        public const string BayerGR8 = "BayerGR8";
        public const string BayerGR10 = "BayerGR10";
        public const string BayerGR12 = "BayerGR12";

        public const string BayerGR10Packed = "BayerGR10Packed";
        public const string BayerGR12Packed = "BayerGR12Packed";

        public const string BayerRG8 = "BayerRG8";
        public const string BayerRG10 = "BayerRG10";
        public const string BayerRG12 = "BayerRG12";

        public const string BayerRG10Packed = "BayerRG10Packed";
        public const string BayerRG12Packed = "BayerRG12Packed";

        public const string YUV422Packed = "YUV422Packed";

        /// <summary>
        /// The Packed RGB/BGR names and the plain RGB8/BGR8 names are distinct constants, and both
        /// sets are kept.
        /// </summary>
        public const string RGB8Packed = "RGB8Packed";
        public const string BGR8Packed = "BGR8Packed";
        public const string RGBA8Packed = "RGBA8Packed";
        public const string BGRA8Packed = "BGRA8Packed";

        public const string RGB8 = "RGB8";
        public const string BGR8 = "BGR8";
    }
}
