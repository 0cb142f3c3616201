/*
 * Holds an OpenCV VideoWriter together with fixed recording constants: 30 frames per second at
 * 1280x720.
 */
using OpenCvSharp;

namespace Service.Camera.Implementations
{
    public class cvVideoWriter
    {
        public const int RECORD_FPS = 30;
        public const int RECORD_HD_WIDTH = 1280;
        public const int RECORD_HD_HEIGHT = 720;

        public VideoWriter VideoWriter { get; set; }

        public cvVideoWriter()
        {

        }
    }
}
