/*
 * Declares the managed mirrors of the native AAMVA parse result, so the marshaller can copy it
 * field for field. Each struct is sequential with Pack = 1, so there is no padding, and field
 * order and sizes must match the native side exactly. Strings are ByValTStr buffers of fixed size
 * held inline. Under the default ANSI character set each character takes one byte, and a string
 * read back stops at its first null. The enums are int-backed, so each is stored as four bytes.
 */
using System.Runtime.InteropServices;
using TORRADOR.Readers.Interop;

namespace TORRADOR.Readers
{
  [StructLayoutAttribute( LayoutKind.Sequential, Pack = 1 )]
  public struct AAMVAData
  {
    /// <summary>
    /// AAMVAData holds the parsed fields first and the header second, so swapping them would shift
    /// every later offset.
    /// </summary>
    public AAMVAParsedData Parsed;
    public AAMVAHeader Header;
    public int DataItemCount;

    public AAMVADataItem[] DataItems;
  }

  [StructLayoutAttribute( LayoutKind.Sequential, Pack = 1 )]
  public struct AAMVADataItem
  {
    /// <summary>
    /// ID, Name and Value are each inline buffers, so one item's native size is the sum of the
    /// three constant lengths.
    /// </summary>
    [MarshalAs( UnmanagedType.ByValTStr, SizeConst = Constants.AAMVA_DATA_ID_LENGTH )]
    public string ID;

    [MarshalAs( UnmanagedType.ByValTStr, SizeConst = Constants.AAMVA_MAX_BUFFER_LENGTH )]
    public string Name;

    [MarshalAs( UnmanagedType.ByValTStr, SizeConst = Constants.AAMVA_MAX_BUFFER_LENGTH )]
    public string Value;
  }

  public enum AAMVAEyeColour : int
  {
    EYE_COLOUR_UNK = 0,
    EYE_COLOUR_BLK = 1,
    EYE_COLOUR_BLU = 2,
    EYE_COLOUR_BRO = 3,
    EYE_COLOUR_GRY = 4,
    EYE_COLOUR_GRN = 5,
    EYE_COLOUR_HAZ = 6,
    EYE_COLOUR_MAR = 7,
    EYE_COLOUR_PNK = 8,
    EYE_COLOUR_DIC = 9,
  };

  public enum AAMVAHairColour : int
  {
    HAIR_COLOUR_UNK = 0,
    HAIR_COLOUR_BAL = 1,
    HAIR_COLOUR_BLK = 2,
    HAIR_COLOUR_BLN = 3,
    HAIR_COLOUR_BRO = 4,
    HAIR_COLOUR_GRY = 5,
    HAIR_COLOUR_RED = 6,
    HAIR_COLOUR_SDY = 7,
    HAIR_COLOUR_WHI = 8
  };

  [StructLayoutAttribute( LayoutKind.Sequential, Pack = 1 )]
  public struct AAMVAHeader
  {
    [MarshalAs( UnmanagedType.ByValTStr, SizeConst = Constants.AAMVA_FILE_TYPE_LENGTH )]
    public string FileType;

    [MarshalAs( UnmanagedType.ByValTStr, SizeConst = Constants.AAMVA_IIN_LENGTH )]
    public string IIN;

    [MarshalAs( UnmanagedType.ByValTStr, SizeConst = Constants.AAMVA_MAX_BUFFER_LENGTH )]
    public string IssuerName;
    /// <summary>
    /// Version and JurisdictionVersion follow the three string buffers directly, with no padding
    /// before them.
    /// </summary>
    public int Version;
    public int JurisdictionVersion;
  }

  [StructLayoutAttribute( LayoutKind.Sequential, Pack = 1 )]
  public struct AAMVAMeasurement
  {
    /// <summary>
    /// A measurement is a raw number plus a format code giving its unit, eight bytes in all.
    /// </summary>
    public uint Measurement;
    public AAMVAMeasurementFormat Format;
  }

  public enum AAMVAMeasurementFormat : int
  {
    MEASUREMENT_UNKNOWN = 0,
    MEASUREMENT_IN = 1,
    MEASUREMENT_CM = 2,
    MEASUREMENT_LB = 3,
    MEAUSREMENT_KG = 4
  }

  [StructLayoutAttribute( LayoutKind.Sequential, Pack = 1 )]
  public struct AAMVAParsedData
  {
    [MarshalAs( UnmanagedType.ByValTStr, SizeConst = Constants.AAMVA_MAX_BUFFER_LENGTH )]
    public string LicenceNumber;

    [MarshalAs( UnmanagedType.ByValTStr, SizeConst = Constants.AAMVA_MAX_BUFFER_LENGTH )]
    public string FullName;

    [MarshalAs( UnmanagedType.ByValTStr, SizeConst = Constants.AAMVA_MAX_BUFFER_LENGTH )]
    public string Surname;

    [MarshalAs( UnmanagedType.ByValTStr, SizeConst = Constants.AAMVA_MAX_BUFFER_LENGTH )]
    public string Forename;

    [MarshalAs( UnmanagedType.ByValTStr, SizeConst = Constants.AAMVA_MAX_BUFFER_LENGTH )]
    public string MiddleName;

    /// <summary>
    /// NameSuffix and AddressCountry use a literal size of 4, which holds at most three characters
    /// plus the terminating null.
    /// </summary>
    [MarshalAs( UnmanagedType.ByValTStr, SizeConst = 4 )]
    public string NameSuffix;

    [MarshalAs( UnmanagedType.ByValTStr, SizeConst = Constants.AAMVA_MAX_BUFFER_LENGTH )]
    public string GivenNames;

    [MarshalAs( UnmanagedType.ByValTStr, SizeConst = Constants.AAMVA_SEX_FIELD_LENGTH )]
    public string Sex;

    /// <summary>
    /// ShortSex is a single byte, and with Pack = 1 DateOfBirth begins on the very next byte; each
    /// Date then adds 12 bytes.
    /// </summary>
    public byte ShortSex;

    public Date DateOfBirth;
    public Date IssueDate;
    public Date ExpiryDate;

    [MarshalAs( UnmanagedType.ByValTStr, SizeConst = Constants.AAMVA_MAX_BUFFER_LENGTH )]
    public string AddressStreet;

    [MarshalAs( UnmanagedType.ByValTStr, SizeConst = Constants.AAMVA_MAX_BUFFER_LENGTH )]
    public string AddressCity;

    [MarshalAs( UnmanagedType.ByValTStr, SizeConst = Constants.AAMVA_MAX_BUFFER_LENGTH )]
    public string AddressState;

    [MarshalAs( UnmanagedType.ByValTStr, SizeConst = Constants.AAMVA_MAX_BUFFER_LENGTH )]
    public string AddressPostalCode;

    [MarshalAs( UnmanagedType.ByValTStr, SizeConst = 4 )]
    public string AddressCountry;

    public AAMVAMeasurement Height;
    public AAMVAMeasurement Weight;

    public AAMVAHairColour HairColour;
    public AAMVAEyeColour EyeColour;
  }
}
