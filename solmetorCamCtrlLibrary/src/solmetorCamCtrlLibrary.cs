using System;
using System.Runtime.CompilerServices;

namespace solmetorCamCtrlLibrary
{
  /// CVSACCESSTYPE
  public enum SolmetorAccessType : int
  {
      /// <summary>
      /// Because AccessUnknown is 0, a default or zeroed field reads as unknown access.
      /// </summary>
      AccessUnknown = 0, ///< Unknown access type 
      AccessOpen    = 1, ///< Open access (monitoring mode) 
      AccessControl = 2, ///< Exclusive configuration access
      /// <summary>
      /// AccessExclusive keeps its own value 3, so a check against AccessControl alone does not
      /// match it.
      /// </summary>
      AccessExclusive = 3, ///< Obsolete, same as AccessControl
      AccessReadOnly  = 4, ///< Obsolete
  };

  /// CVSBUFFER
  public struct SolmetorBuffer
  {
      public bool isAlloced;  ///< If the Hub have to free the buffer
      public UInt64 blockID;  ///< Unique block Id returned by the FrameReady event 
      public UInt64 timestamp;///< Time stamp of the buffer image when taking acquisition. Input only 
      /// <summary>
      /// Being UInt32, the size tops out at 4,294,967,295 bytes. A 1920 x 1080 BGR frame needs
      /// 6,220,800.
      /// </summary>
      public UInt32 size;     ///< Actual buffer size
      /// <summary>
      /// The image header is embedded by value, so copying a SolmetorBuffer copies pImage but not the
      /// pixels, and every copy points at the same memory.
      /// </summary>
      public SolmetorImage image;  ///< Image header, defining the image info and the actual pixel pointer
  };

  /// CVSCOLOR - default value are from CVSYSTEM.H
  internal static class SolmetorColorBits {
      /// <summary>
      /// Source kinds are whole values of the 0x000F0000 field, not single flags. BAYERGR
      /// 0x000A0000 is BAYERRG | BAYERGB, and RGB 0x000E0000 sets three bits, so mask the field and
      /// compare for equality; a bit test would report BayerGR as BayerRG too. SolmetorConvertColor
      /// spells its values as literals, so editing a constant here does not change that enum.
      /// </summary>
      public const UInt32 SRCPIXELMONO    = 0x00010000;
      public const UInt32 SRCPIXELBAYERBG = 0x00020000;
      public const UInt32 SRCPIXELBAYERGB = 0x00040000;
      public const UInt32 SRCPIXELBAYERRG = 0x00080000;
      public const UInt32 SRCPIXELBAYERGR = 0x000A0000;
      public const UInt32 SRCPIXELYUV     = 0x000C0000;
      public const UInt32 SRCPIXELRGB     = 0x000E0000;

      // pixel depth are bit wise.
      public const UInt32 SRCPIXEL8BIT    = 0x00001000;
      public const UInt32 SRCPIXEL10BIT   = 0x00002000;
      public const UInt32 SRCPIXEL12BIT   = 0x00004000;
      public const UInt32 SRCPIXEL16BIT   = 0x00008000;
      /// <summary>
      /// 24BIT 0xA000 equals 16BIT | 10BIT, so the depth field must also be compared as a whole,
      /// despite the bitwise note above.
      /// </summary>
      public const UInt32 SRCPIXEL24BIT   = 0x0000A000;

      // Special cases
      public const UInt32 SRCPIXELNONE    = 0x00000100;
      /// <summary>
      /// NONE and PACKED share the 0x00000F00 field, and every conversion code carries exactly one
      /// of them.
      /// </summary>
      public const UInt32 SRCPIXELPACKED  = 0x00000200;

      /// <summary>
      /// Destinations are values of the 0x000000F0 field: GRAY 1, BGR 2, RGB 3. RGB 0x30 has both
      /// the GRAY and BGR bits set, so compare rather than bit-test. Among the conversion codes,
      /// only YUV422pToRGB carries DSTPIXELRGB.
      /// </summary>
      public const UInt32 DSTPIXELGRAY    = 0x00000010;
      public const UInt32 DSTPIXELBGR     = 0x00000020;  // Always 24bits
      public const UInt32 DSTPIXELRGB     = 0x00000030;  // Always 24bits

      /// <summary>
      /// The filter selector takes the low nibble. With NONE at 0, an unfiltered code leaves that
      /// nibble clear.
      /// </summary>
      public const UInt32 DSTFILTERNONE   = 0;
      public const UInt32 DSTFILTER3X3    = 1;
  };

  /// CVSCONVERTCOLOR
  public enum SolmetorConvertColor : UInt32
  {
    // RGB conversions
    RGB2BGR           = 0x000EA120,	///< Swap Red and blue 
    /// <summary>
    /// Both names hold 0x000EA120, which is SRCPIXELRGB | SRCPIXEL24BIT | SRCPIXELNONE |
    /// DSTPIXELBGR, so the two directions are one code.
    /// </summary>
    BGR2RGB           = 0x000EA120,	///< Swap Red and blue 


    // Bayer to RGB conversions using 2x2 algorithm

    BayerBG2BGR       = 0x00021120,	///< Convert BayerBG image to BGR 24-bit.
    BayerGB2BGR       = 0x00041120,	///< Convert BayerGB image to BGR 24-bit.
    BayerRG2BGR       = 0x00081120,	///< Convert BayerRG image to BGR 24-bit.
    BayerGR2BGR       = 0x000A1120,	///< Convert BayerGR image to BGR 24-bit.
  
    /// <summary>
    /// The RGB-output names reuse the BGR code of the mirrored pattern, with BG paired to RG and GB
    /// paired to GR. BayerBG2RGB equals BayerRG2BGR at 0x00081120, so its destination field stays
    /// DSTPIXELBGR. Because two names share one value, a switch cannot list both as cases, and
    /// Enum.ToString may return either name.
    /// </summary>
    BayerBG2RGB       = 0x00081120,	///< Convert BayerBG image to RGB 24-bit.
    BayerGB2RGB       = 0x000A1120,	///< Convert BayerGB image to RGB 24-bit.
    BayerRG2RGB       = 0x00021120,	///< Convert BayerRG image to RGB 24-bit.
    BayerGR2RGB       = 0x00041120,	///< Convert BayerGR image to RGB 24-bit.
  
    BayerBG2GRAY      = 0x00021110,	///< Convert BayerBG image to MONO 8-bit.
    BayerGB2GRAY      = 0x00041110,	///< Convert BayerGB image to MONO 8-bit.
    BayerRG2GRAY      = 0x00081110,	///< Convert BayerRG image to MONO 8-bit.
    BayerGR2GRAY      = 0x000A1110,	///< Convert BayerGR image to MONO 8-bit.


    BayerBG10ToBGR    = 0x00022120,	///< Convert BayerBG 10-bit image to BGR 24-bit.
    BayerGB10ToBGR    = 0x00042120,	///< Convert BayerGB 10-bit image to BGR 24-bit.
    BayerRG10ToBGR    = 0x00082120,	///< Convert BayerRG 10-bit image to BGR 24-bit.
    BayerGR10ToBGR    = 0x000A2120,	///< Convert BayerGR 10-bit image to BGR 24-bit.

    BayerBG10ToRGB    = 0x00082120,	///< Convert BayerBG 10-bit image to RGB 24-bit.
    BayerGB10ToRGB    = 0x000A2120,	///< Convert BayerGB 10-bit image to RGB 24-bit.
    BayerRG10ToRGB    = 0x00022120,	///< Convert BayerRG 10-bit image to RGB 24-bit.
    BayerGR10ToRGB    = 0x00042120,	///< Convert BayerGR 10-bit image to RGB 24-bit.

    BayerBG10ToGRAY   = 0x00022110,	///< Convert BayerBG 10-bit image to MONO 8-bit.
    BayerGB10ToGRAY   = 0x00042110,	///< Convert BayerGB 10-bit image to MONO 8-bit.
    BayerRG10ToGRAY   = 0x00082110,	///< Convert BayerRG 10-bit image to MONO 8-bit.
    BayerGR10ToGRAY   = 0x000A2110,	///< Convert BayerGR 10-bit image to MONO 8-bit.

    /// <summary>
    /// The "p" codes put SRCPIXELPACKED in place of SRCPIXELNONE: 0x00022220 is BAYERBG | 10BIT |
    /// PACKED 0x200 | BGR.
    /// </summary>
    BayerBG10pToBGR   = 0x00022220,	///< Convert BayerBG 10p image to BGR 24-bit.
    BayerGB10pToBGR   = 0x00042220,	///< Convert BayerGB 10p image to BGR 24-bit.
    BayerRG10pToBGR   = 0x00082220,	///< Convert BayerRG 10p image to BGR 24-bit.
    BayerGR10pToBGR   = 0x000A2220,	///< Convert BayerGR 10p image to BGR 24-bit.

    BayerBG10pToRGB   = 0x00082220,	///< Convert BayerBG 10p image to RGB 24-bit.
    BayerGB10pToRGB   = 0x000A2220,	///< Convert BayerGB 10p image to RGB 24-bit.
    BayerRG10pToRGB   = 0x00022220,	///< Convert BayerRG 10p image to RGB 24-bit.
    BayerGR10pToRGB   = 0x00042220,	///< Convert BayerGR 10p image to RGB 24-bit.

    BayerBG10pToGRAY  = 0x00022210,	///< Convert BayerBG 10p image to MONO 8-bit.
    BayerGB10pToGRAY  = 0x00042210,	///< Convert BayerGB 10p image to MONO 8-bit.
    BayerRG10pToGRAY  = 0x00082210,	///< Convert BayerRG 10p image to MONO 8-bit.
    BayerGR10pToGRAY  = 0x000A2210,	///< Convert BayerGR 10p image to MONO 8-bit.

    /// <summary>
    /// In this group the RGB names come before the BGR names, but the aliasing is unchanged:
    /// BayerBG12ToRGB equals BayerRG12ToBGR at 0x00084120.
    /// </summary>
    BayerBG12ToRGB    = 0x00084120,	///< Convert BayerBG 12-bit image to RGB 24-bit.
    BayerGB12ToRGB    = 0x000A4120,	///< Convert BayerGB 12-bit image to RGB 24-bit.
    BayerRG12ToRGB    = 0x00024120,	///< Convert BayerRG 12-bit image to RGB 24-bit.
    BayerGR12ToRGB    = 0x00044120,	///< Convert BayerGR 12-bit image to RGB 24-bit.

    BayerBG12ToBGR    = 0x00024120,	///< Convert BayerBG 12-bit image to BGR 24-bit.
    BayerGB12ToBGR    = 0x00044120,	///< Convert BayerGB 12-bit image to BGR 24-bit.
    BayerRG12ToBGR    = 0x00084120,	///< Convert BayerRG 12-bit image to BGR 24-bit.
    BayerGR12ToBGR    = 0x000A4120,	///< Convert BayerGR 12-bit image to BGR 24-bit.

    BayerBG12ToGRAY   = 0x00024110,	///< Convert BayerBG 12-bit image to MONO 8-bit.
    BayerGB12ToGRAY   = 0x00044110,	///< Convert BayerGB 12-bit image to MONO 8-bit.
    BayerRG12ToGRAY   = 0x00084110,	///< Convert BayerRG 12-bit image to MONO 8-bit.
    BayerGR12ToGRAY   = 0x000A4110,	///< Convert BayerGR 12-bit image to MONO 8-bit.

    BayerBG12pToBGR   = 0x00024220,	///< Convert BayerBG 12p image to BGR 24-bit.
    BayerGB12pToBGR   = 0x00044220,	///< Convert BayerGB 12p image to BGR 24-bit.
    BayerRG12pToBGR   = 0x00084220,	///< Convert BayerRG 12p image to BGR 24-bit.
    BayerGR12pToBGR   = 0x000A4220,	///< Convert BayerGR 12p image to BGR 24-bit.
        
    BayerBG12pToRGB   = 0x00084220,	///< Convert BayerBG 12p image to RGB 24-bit.
    BayerGB12pToRGB   = 0x000A4220,	///< Convert BayerGB 12p image to RGB 24-bit.
    BayerRG12pToRGB   = 0x00024220,	///< Convert BayerRG 12p image to RGB 24-bit.
    BayerGR12pToRGB   = 0x00044220,	///< Convert BayerGR 12p image to RGB 24-bit.

    BayerBG12pToGRAY  = 0x00024210,	///< Convert BayerBG 12p image to MONO 8-bit.
    BayerGB12pToGRAY  = 0x00044210,	///< Convert BayerGB 12p image to MONO 8-bit.
    BayerRG12pToGRAY  = 0x00084210,	///< Convert BayerRG 12p image to MONO 8-bit.
    BayerGR12pToGRAY  = 0x000A4210,	///< Convert BayerGR 12p image to MONO 8-bit.

    // YUV422 to RGB conversion
    YUV422pToRGB      = 0x000C8230,	///< Convert YUV422 image to RGB 24-bit.


    // Mono operations

    Mono10ToMono8     = 0x00012110,	///< Convert Mono10 image to Mono8.
    /// <summary>
    /// Mono codes pair SRCPIXELMONO with DSTPIXELGRAY: 0x00014110 is 0x00010000 | SRCPIXEL12BIT
    /// 0x4000 | NONE 0x100 | GRAY 0x10.
    /// </summary>
    Mono12ToMono8     = 0x00014110,	///< Convert Mono12 image to Mono8.
    Mono10pToMono8    = 0x00012210,	///< Convert Mono10p image to Mono8.
    Mono12pToMono8    = 0x00014210,	///< Convert Mono12p image to Mono8.


    // Bayer to RGB conversions using 3x3 algorithm

    BayerBG2BGR_3x3       = 0x00021121,	///< Convert BayerBG image to BGR 24-bit with 3x3 filter.
    BayerGB2BGR_3x3       = 0x00041121,	///< Convert BayerGB image to BGR 24-bit with 3x3 filter.
    BayerRG2BGR_3x3       = 0x00081121,	///< Convert BayerRG image to BGR 24-bit with 3x3 filter.
    BayerGR2BGR_3x3       = 0x000A1121,	///< Convert BayerGR image to BGR 24-bit with 3x3 filter.

    BayerBG2RGB_3x3       = 0x00081121,	///< Convert BayerBG image to RGB 24-bit with 3x3 filter.
    BayerGB2RGB_3x3       = 0x000A1121,	///< Convert BayerGB image to RGB 24-bit with 3x3 filter.
    BayerRG2RGB_3x3       = 0x00021121,	///< Convert BayerRG image to RGB 24-bit with 3x3 filter.
    BayerGR2RGB_3x3       = 0x00041121,	///< Convert BayerGR image to RGB 24-bit with 3x3 filter.

    BayerBG2GRAY_3x3      = 0x00021111,	///< Convert BayerBG image to MONO 8-bit with 3x3 filter.
    BayerGB2GRAY_3x3      = 0x00041111,	///< Convert BayerGB image to MONO 8-bit with 3x3 filter.
    BayerRG2GRAY_3x3      = 0x00081111,	///< Convert BayerRG image to MONO 8-bit with 3x3 filter.
    BayerGR2GRAY_3x3      = 0x000A1111,	///< Convert BayerGR image to MONO 8-bit with 3x3 filter.

    BayerBG10ToBGR_3x3    = 0x00022121,	///< Convert BayerBG 10-bit image to BGR 24-bit with 3x3 filter.
    BayerGB10ToBGR_3x3    = 0x00042121,	///< Convert BayerGB 10-bit image to BGR 24-bit with 3x3 filter.
    BayerRG10ToBGR_3x3    = 0x00082121,	///< Convert BayerRG 10-bit image to BGR 24-bit with 3x3 filter.
    BayerGR10ToBGR_3x3    = 0x000A2121,	///< Convert BayerGR 10-bit image to BGR 24-bit with 3x3 filter.

    BayerBG10ToRGB_3x3    = 0x00082121,	///< Convert BayerBG 10-bit image to RGB 24-bit with 3x3 filter.
    BayerGB10ToRGB_3x3    = 0x000A2121,	///< Convert BayerGB 10-bit image to RGB 24-bit with 3x3 filter.
    BayerRG10ToRGB_3x3    = 0x00022121,	///< Convert BayerRG 10-bit image to RGB 24-bit with 3x3 filter.
    BayerGR10ToRGB_3x3    = 0x00042121,	///< Convert BayerGR 10-bit image to RGB 24-bit with 3x3 filter.

    BayerBG10ToGRAY_3x3   = 0x00022111,	///< Convert BayerBG 10-bit image to MONO 8-bit with 3x3 filter.
    BayerGB10ToGRAY_3x3   = 0x00042111,	///< Convert BayerGB 10-bit image to MONO 8-bit with 3x3 filter.
    BayerRG10ToGRAY_3x3   = 0x00082111,	///< Convert BayerRG 10-bit image to MONO 8-bit with 3x3 filter.
    BayerGR10ToGRAY_3x3   = 0x000A2111,	///< Convert BayerGR 10-bit image to MONO 8-bit with 3x3 filter.
        
    BayerBG10pToBGR_3x3   = 0x00022221,	///< Convert BayerBG 10p image to BGR 24-bit with 3x3 filter.
    BayerGB10pToBGR_3x3   = 0x00042221,	///< Convert BayerGB 10p image to BGR 24-bit with 3x3 filter.
    BayerRG10pToBGR_3x3   = 0x00082221,	///< Convert BayerRG 10p image to BGR 24-bit with 3x3 filter.
    BayerGR10pToBGR_3x3   = 0x000A2221,	///< Convert BayerGR 10p image to BGR 24-bit with 3x3 filter.

    BayerBG10pToRGB_3x3   = 0x00082221,	///< Convert BayerBG 10p image to RGB 24-bit with 3x3 filter.
    BayerGB10pToRGB_3x3   = 0x000A2221,	///< Convert BayerGB 10p image to RGB 24-bit with 3x3 filter.
    BayerRG10pToRGB_3x3   = 0x00022221,	///< Convert BayerRG 10p image to RGB 24-bit with 3x3 filter.
    BayerGR10pToRGB_3x3   = 0x00042221,	///< Convert BayerGR 10p image to RGB 24-bit with 3x3 filter.

    BayerBG10pToGRAY_3x3  = 0x00022211,	///< Convert BayerBG 10p image to MONO 8-bit with 3x3 filter.
    BayerGB10pToGRAY_3x3  = 0x00042211,	///< Convert BayerGB 10p image to MONO 8-bit with 3x3 filter.
    BayerRG10pToGRAY_3x3  = 0x00082211,	///< Convert BayerRG 10p image to MONO 8-bit with 3x3 filter.
    BayerGR10pToGRAY_3x3  = 0x000A2211,	///< Convert BayerGR 10p image to MONO 8-bit with 3x3 filter.

    BayerBG12ToBGR_3x3    = 0x00024121,	///< Convert BayerBG 12-bit image to BGR 24-bit with 3x3 filter.
    BayerGB12ToBGR_3x3    = 0x00044121,	///< Convert BayerGB 12-bit image to BGR 24-bit with 3x3 filter.
    BayerRG12ToBGR_3x3    = 0x00084121,	///< Convert BayerRG 12-bit image to BGR 24-bit with 3x3 filter.
    BayerGR12ToBGR_3x3    = 0x000A4121,	///< Convert BayerGR 12-bit image to BGR 24-bit with 3x3 filter.

    BayerBG12ToRGB_3x3    = 0x00084121,	///< Convert BayerBG 12-bit image to RGB 24-bit with 3x3 filter.
    BayerGB12ToRGB_3x3    = 0x000A4121,	///< Convert BayerGB 12-bit image to RGB 24-bit with 3x3 filter.
    BayerRG12ToRGB_3x3    = 0x00024121,	///< Convert BayerRG 12-bit image to RGB 24-bit with 3x3 filter.
    BayerGR12ToRGB_3x3    = 0x00044121,	///< Convert BayerGR 12-bit image to RGB 24-bit with 3x3 filter.

    BayerBG12ToGRAY_3x3   = 0x00024111,	///< Convert BayerBG 12-bit image to MONO 8-bit with 3x3 filter.
    BayerGB12ToGRAY_3x3   = 0x00044111,	///< Convert BayerGB 12-bit image to MONO 8-bit with 3x3 filter.
    BayerRG12ToGRAY_3x3   = 0x00084111,	///< Convert BayerRG 12-bit image to MONO 8-bit with 3x3 filter.
    BayerGR12ToGRAY_3x3   = 0x000A4111,	///< Convert BayerGR 12-bit image to MONO 8-bit with 3x3 filter.

    BayerBG12pToBGR_3x3   = 0x00024221,	///< Convert BayerBG 12p image to BGR 24-bit with 3x3 filter.
    BayerGB12pToBGR_3x3   = 0x00044221,	///< Convert BayerGB 12p image to BGR 24-bit with 3x3 filter.
    BayerRG12pToBGR_3x3   = 0x00084221,	///< Convert BayerRG 12p image to BGR 24-bit with 3x3 filter.
    BayerGR12pToBGR_3x3   = 0x000A4221,	///< Convert BayerGR 12p image to BGR 24-bit with 3x3 filter.
        
    BayerBG12pToRGB_3x3   = 0x00084221,	///< Convert BayerBG 12p image to RGB 24-bit with 3x3 filter.
    BayerGB12pToRGB_3x3   = 0x000A4221,	///< Convert BayerGB 12p image to RGB 24-bit with 3x3 filter.
    BayerRG12pToRGB_3x3   = 0x00024221,	///< Convert BayerRG 12p image to RGB 24-bit with 3x3 filter.
    BayerGR12pToRGB_3x3   = 0x00044221,	///< Convert BayerGR 12p image to RGB 24-bit with 3x3 filter.

    BayerBG12pToGRAY_3x3  = 0x00024211,	///< Convert BayerBG 12p image to MONO 8-bit with 3x3 filter.
    BayerGB12pToGRAY_3x3  = 0x00044211,	///< Convert BayerGB 12p image to MONO 8-bit with 3x3 filter.
    BayerRG12pToGRAY_3x3  = 0x00084211,	///< Convert BayerRG 12p image to MONO 8-bit with 3x3 filter.
    BayerGR12pToGRAY_3x3  = 0x000A4211,	///< Convert BayerGR 12p image to MONO 8-bit with 3x3 filter.
  };

  public enum SolmetorDeviceInfo : int
  {
    /// <summary>
    /// Info keys start at 10000 and run without gaps to 10006, well apart from the values of the
    /// other enums here.
    /// </summary>
    UserId       = 10000, ///< User assigned name
    ModelName    = 10001, ///< Device model name
    SerialNumber = 10002, ///< Device serial number
    DeviceVersion= 10003, ///< Device version
    MacAddress   = 10004, ///< Interface MAC address
    IpAddress    = 10005, ///< Device IP address
    CurrentSpeed = 10006, ///< Current link speed
  };

  /// CVSERR
  public enum SolmetorError : int
  {
    /// No Error 
    MCAM_ERR_OK = 0,
    /// Undefined error 
    MCAM_ERR_GENERIC_ERROR   = -1001,
    /// Cvslib is uninitialized. 
    MCAM_ERR_NOT_INITIALIZED = -1002,
    /// Function not implemented. 
    MCAM_ERR_NOT_IMPLEMENTED = -1003,
    /// Function could not be performed due to state of system/lib or device. 
    MCAM_ERR_BUSY            = -1004,
    /// A necessary call for performing the function has not been done. For instance, Abort during no acqusition. 
    MCAM_ERR_STATE_ERROR     = -1005,
    /// Device not connected. 
    MCAM_ERR_NOT_CONNECTED   = -1006,
    /// Could not find the required element. 
    MCAM_ERR_NOT_FOUND       = -1007,
    /// Reached the end of the list/item. 
    MCAM_ERR_NO_MORE_ITEM    = -1008,
    /// Invalid function parameter. 
    MCAM_ERR_INVALID_PARAMETER = -1009,
    /// Could not open/access/write to the file. 
    MCAM_ERR_FILE_ERROR      = -1010,
    /// Exceeded the maximum timeout valid for the request. 
    MCAM_ERR_TIMEOUT         = -1011,
    /// The whole operation was aborted by calling abort. 
    MCAM_ERR_ABORTED         = -1012,
    /// The supplied buffer is not large enough to hold the whole string. 
    MCAM_ERR_BUFFER_TOO_SMALL= -1013,
    /// Could not create/access/delete a file. 
    MCAM_ERR_CANNOT_OPEN_FILE= -1014,
    /// Thread related error. 
    MCAM_ERR_THREAD_ERROR    = -1015,
    /// The frame grabber encountered a format that it could not understand. 
    MCAM_ERR_INVALID_DATA_FORMAT = -1016,
    /// <summary>Resources run out.</summary>
    MCAM_ERR_NOT_ENOUGH_MEMORY = -1017,
    /// <summary>Operation was canceled, normal condition</summary>
    MCAM_ERR_CANCEL            = -1018,
    /// <summary>In Progress operation - Only EHANCED_FUNCTION_SET and over as OperationResult</summary>
    MCAM_ERR_PENDING           = -1019,
    /// Licence not available or expired
    MCAM_ERR_NO_LICENSE        = -1020,
    /// Manifest file cannot be read
    MCAM_ERR_CANT_READ_MANIFEST= -1021,
    /// Not supported operation
    MCAM_ERR_NOT_SUPPORTED     = -1022,
    /// Overflow / FIFO- or buffer overflow
    MCAM_ERR_OVERFLOW          = -1023,
    /// Image processing could not be done
    MCAM_ERR_IMAGE_ERROR       = -1024,
    /// <summary>Not all Packets received, Resend did not recover all missing Data </summary>
    MCAM_ERR_MISSING_PACKETS   = -1025,
    /// <summary>Some error - for example timeout - during resend procedure or too many packet where missing</summary>
    MCAM_ERR_TOO_MANY_RESENDS  = -1026,
    /// <summary>Some error - for example timeout - during resend procedure or too many packet where missing</summary>
    MCAM_ERR_RESENDS_FAILURE   = -1027,
    /// <summary>too many consecutive packets to recover, for example block missing</summary>
    MCAM_ERR_TOO_MANY_CONSECUTIVE_RESENDS = -1028,
    /// <summary>Acquisition was automatically aborted due to some detected problem (resends failed, too many missing packets, etc.)</summary>
    MCAM_ERR_AUTO_ABORTED         = -1029,
    /// <summary>Version of the resource does not correspond to requested version</summary>
    MCAM_ERR_BAD_VERSION          = -1030,
    /// <summary>"No more entry" from hub::GetAnyXmlElement (equivalent xml error XML_NO_MORE_ENTRY</summary>
    MCAM_ERR_NO_MORE_ENTRY        = -1031,
    /// <summary>Operation timed out because there is no data available</summary>
    MCAM_ERR_NO_AVAILABLE_DATA    = -1032,
    /// <summary>Unknown network problem</summary>
    MCAM_ERR_NETWORK_ERROR        = -1033,
    /// <summary>Data for driver is out of sync, resynchronized should occur,</summary>
    MCAM_ERR_RESYNC               = -1034,
    /// <summary>Received UART data does not pass sanity check, often due to producer/driver mismatch.</summary>
    MCAM_ERR_CORRUPTED_DATA       = -1035,
    /// <summary>A problem related to the actual XML file (e.g. XML error"</summary>
    MCAM_ERR_GENICAM_XML_ERROR    = -1036,
    /// <summary>Device ID given to DGI is out-of-lib-range</summary>
    MCAM_ERR_NO_DEVICE            = -1037,
    /// <summary>System ID given to DGI is out-of-lib-range</summary>
    MCAM_ERR_NO_SYSTEM            = -1038,
    /// <summary>
    /// Failure codes run without gaps from -1001 down to this one. Every failure is negative and
    /// only success is zero, so a zeroed SolmetorError reads as MCAM_ERR_OK.
    /// </summary>
    MCAM_ERR_NOT_OPEN_SYSTEM      = -1039
  } ;

  /// CVSEVENT
  public struct SolmetorEvent
  {
      /// <summary>
      /// A zeroed SolmetorEvent has id 0, which matches no SolmetorEventId member.
      /// </summary>
      public SolmetorEventId id;       ///< Indicates what triggered this event.
      public UInt64 timestamp;    ///< Time stamp for when the event occured.
      /// <summary>
      /// The layout behind data depends on id, and only dataLength bytes of it are meaningful.
      /// Copying the event copies the pointer, not the data.
      /// </summary>
      public IntPtr data;         ///< Pointer to data depending on the event.
      public UInt32 dataLength;   ///< How much data that is pointed by data
  };

  /// CVSEVENTID
  public enum SolmetorEventId : int
  {
	  /// <summary>
	  /// IDs rise in steps of 4 from 0x10 to 0x34 with no gaps.
	  /// </summary>
	  DeviceDisconnect   = 0x00000010,  ///< Device disconnected according to Lost Heartbeat registry
	  ExposureEnd	       =	0x00000014,  ///< Device exposure end.
    AcquisitionTransferStart = 0x00000018,  ///< The device has (has requested to) send a block of data
    AcquisitionTransferEnd = 0x0000001C,  ///< The device has sent the last packet of a data block
    OverTrigger	          = 0x00000020,  ///< Overtrigger have ocurred
    OverTriggerStartMissed =	0x00000024,  ///< The frame that had over trigger will no longer not be transfered from camera memory
    OverTriggerEndMissed	 =	0x00000028,  ///< The frame that referse to the new buffer, was missed
	  TriggerStart         =  0x0000002C,  ///< Trigger detected at start of exposure
    WarningTemperatureState   = 0x00000030, ///< The device is close to critical temperature
    CriticalTemperatureState  = 0x00000034, ///< The device is close to critical temperature and will shut down (might already have done it)
  };

  /// solmetorGrabEventId
  public enum SolmetorGrabEventId : int
  {
    /// <summary>
    /// Values are implicit: NewImage 0, GrabError 1, GrabTimeout 2. Inserting or reordering members
    /// renumbers the later ones, and a default value reads as NewImage.
    /// </summary>
    NewImage,
    GrabError,
    GrabTimeout
  };

  /// CVSIMAGE
  public struct SolmetorImage
  {
      public Int32 width;     ///< Image width, Image size is related to the ROI of the camera
      public Int32 height;    ///< Image height, Image size is related to the ROI of the camera
      /// <summary>
      /// With step 0 the line length is derived. An 8-bit BGR image 640 wide gives 640 x 3 = 1920
      /// bytes per line, and the whole image spans height times that.
      /// </summary>
      public Int32 step;      ///< Number bytes in the image line, zero indicate N = width x Bytes Per Pixel
      public Int32 channels;  ///< Number of color channels, 3 indicate RGB and 1 Monochrome image 
      /// <summary>
      /// This is a raw address; nothing in this struct owns or frees the memory, and a default
      /// SolmetorImage holds IntPtr.Zero.
      /// </summary>
      public IntPtr pImage;   ///< Pointer to the image 
  };

  
  /// CVSVISIBILITY
  public enum SolmetorVisibility : int
  {
    /// <summary>
    /// Values rise from Beginner 0 to Invisible 3, so a numeric threshold follows this order, and
    /// the default is Beginner.
    /// </summary>
    Beginner  = 0, ///< Beginner visible features
    Expert    = 1, ///< Expert features visible
    Guru      = 2,  ///< Guru features visible
    Invisible = 3, ///< Non-visible feature
  };

  /// CVSXMLVERSION
  public enum SolmetorXmlVersion : int
  {
    /// <summary>
    /// Values are implicit at 0 and 1, so a default SolmetorXmlVersion is Version_1_0.
    /// </summary>
    Version_1_0,
    Version_1_1
  };


}
