using System;

namespace velvaLix
{
    /// <summary>
    /// Application defined byte array type.
    /// </summary>
    public class RawImage : ICloneable
    {
        /// <summary>
        /// Image buffer.
        /// </summary>
        public byte[] RawImageData { get; private set; }

        /// <summary>
        /// Width size of image buffer.
        /// </summary>
        public int Width { get; private set; }

        /// <summary>
        /// Height size of image buffer.
        /// </summary>
        public int Height { get; private set; }

        /// <summary>
        /// Channel size of image buffer.
        /// </summary>
        public int Channels { get; private set; }

        /// <summary>
        /// Data size of image buffer.
        /// </summary>
        public int BufferSize { get; private set; }

        /// <summary>
        /// Width length of image buffer.
        /// </summary>
        public int Step { get; private set; }

        /// <summary>
        /// Gets or sets the camera pixel format.
        /// </summary>
        public string PixelFormat { get; private set; }

        /// <summary>
        /// Constructor defined for internal use of the byte type.
        /// </summary>
        /// <param name="RawImageData">data</param>
        /// <param name="Width">width</param>
        /// <param name="Height">height</param>
        /// <param name="Channels">chennel</param>
        /// <param name="BufferSize">data size</param>
        /// <param name="Step">width lenth</param>
        /// <param name="PixelFormat">pixel format</param>
        public RawImage(byte[] RawImageData, int Width, int Height, int Channels, int BufferSize, int Step, string PixelFormat)
        {
            // Values are stored as given. Nothing checks BufferSize or Step against the array
            // length, and the array is kept by reference.
            this.RawImageData = RawImageData;
            this.Width = Width;
            this.Height = Height;
            this.Channels = Channels;
            this.BufferSize = BufferSize;
            this.Step = Step;
            this.PixelFormat = PixelFormat;
        }

        /// <summary>
        /// Implements ICloneable
        /// </summary>
        public object Clone()
        {
            // The pixel array is copied, so the clone's buffer changes independently; the other
            // fields are values or an immutable string. A null RawImageData throws here.
            return new RawImage((byte[])RawImageData.Clone(), Width, Height, Channels, BufferSize, Step, PixelFormat);
        }
    }
}
