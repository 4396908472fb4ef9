/*
 * Defines the packed layout of codeline results handed over by the native reader: the raw text,
 * three line fields, parsed identity fields, dates, optional data and a fixed block of check-digit
 * entries. DocumentReader's data callback casts the boxed CD_CODELINE_DATA payload to CodelineData
 * and raises ProcessDataCompleted with it. CheckDigitType and CheckDigitResult are int-backed
 * codes. They are used inside each CodelineCheckDigitData entry, and CheckDigitResult also holds
 * the overall validation result.
 */
using System.Runtime.InteropServices;
using TORRADOR.Readers.Interop;

namespace TORRADOR.Readers
{
  /// <summary>
  /// CodelineData structure
  /// </summary>
  [StructLayoutAttribute( LayoutKind.Sequential, Pack = 1 )]
  public struct CodelineData
  {
    /// <summary>
    /// Data and Line1 to Line3 each reserve MAX_CODELINE_LENGTH one-byte characters inline,
    /// including the terminating null.
    /// </summary>
    [MarshalAs( UnmanagedType.ByValTStr, SizeConst = Constants.MAX_CODELINE_LENGTH )]
    public System.String Data;
    public System.Int32 LineCount;

    [MarshalAs( UnmanagedType.ByValTStr, SizeConst = Constants.MAX_CODELINE_LENGTH )]
    public System.String Line1;
    [MarshalAs( UnmanagedType.ByValTStr, SizeConst = Constants.MAX_CODELINE_LENGTH )]
    public System.String Line2;
    [MarshalAs( UnmanagedType.ByValTStr, SizeConst = Constants.MAX_CODELINE_LENGTH )]
    public System.String Line3;

    [MarshalAs( UnmanagedType.ByValTStr, SizeConst = Constants.MAX_CODELINE_FIELD_LENGTH )]
    public System.String DocId;
    [MarshalAs( UnmanagedType.ByValTStr, SizeConst = Constants.MAX_CODELINE_FIELD_LENGTH )]
    public System.String DocType;
    [MarshalAs( UnmanagedType.ByValTStr, SizeConst = Constants.MAX_CODELINE_FIELD_LENGTH )]
    public System.String Surname;
    [MarshalAs( UnmanagedType.ByValTStr, SizeConst = Constants.MAX_CODELINE_FIELD_LENGTH )]
    public System.String Forename;
    [MarshalAs( UnmanagedType.ByValTStr, SizeConst = Constants.MAX_CODELINE_FIELD_LENGTH )]
    public System.String SecondName;
    [MarshalAs( UnmanagedType.ByValTStr, SizeConst = Constants.MAX_CODELINE_FIELD_LENGTH )]
    public System.String Forenames;
    public Date DateOfBirth;
    public Date ExpiryDate;
    [MarshalAs( UnmanagedType.ByValTStr, SizeConst = Constants.MAX_CODELINE_FIELD_LENGTH )]
    public System.String IssuingState;
    [MarshalAs( UnmanagedType.ByValTStr, SizeConst = Constants.MAX_CODELINE_FIELD_LENGTH )]
    public System.String Nationality;
    [MarshalAs( UnmanagedType.ByValTStr, SizeConst = Constants.MAX_CODELINE_FIELD_LENGTH )]
    public System.String DocNumber;
    [MarshalAs( UnmanagedType.ByValTStr, SizeConst = Constants.MAX_CODELINE_FIELD_LENGTH )]
    public System.String Sex;
    public System.Byte ShortSex;
    [MarshalAs( UnmanagedType.ByValTStr, SizeConst = Constants.MAX_OPTIONAL_DATA_LENGTH )]
    public System.String OptionalData1;
    [MarshalAs( UnmanagedType.ByValTStr, SizeConst = Constants.MAX_OPTIONAL_DATA_LENGTH )]
    public System.String OptionalData2;
    /// <summary>
    /// The array is marshalled as exactly MAX_CHECKDIGITDATA_COUNT entries, whatever value
    /// CheckDigitDataListCount holds.
    /// </summary>
    [MarshalAs( UnmanagedType.ByValArray, SizeConst = Constants.MAX_CHECKDIGITDATA_COUNT )]
    public CodelineCheckDigitData[] CheckDigitDataList;
    public System.Int32 CheckDigitDataListCount;
    public CheckDigitResult CodelineValidationResult;

    /// <summary>
    /// UnmanagedType.I1 makes each flag a single byte instead of the four-byte default for bool.
    /// </summary>
    [MarshalAs( UnmanagedType.I1 )]
    public System.Boolean MrzOnRearSide;

    [MarshalAs( UnmanagedType.I1 )]
    public System.Boolean ExpiredDocumentFlag;

    /// <summary>
    /// ImageSource is a plain int at the end, right after the two one-byte flags, with no padding
    /// before it.
    /// </summary>
    public int ImageSource;
  }

  /// <summary>
  /// CheckDigitType defines codeline check digit types
  /// </summary>
  public enum CheckDigitType : int
  {
    CDT_DocID = 0,
    CDT_DOB = 1,
    CDT_Expiry = 2,
    CDT_OptionalData = 3,
    /// <summary>
    /// CDT_Overall has no explicit value, so it takes the next one after 3, which is 4.
    /// </summary>
    CDT_Overall
  }

  /// <summary>
  /// CheckDigitResult defines check digit validation result
  /// </summary>
  public enum CheckDigitResult : int
  {
    CDR_Invalid = 0,
    CDR_Valid = 1,
    CDR_Warning = 2,
    CDR_NotValidated = 3
  }

  /// <summary>
  /// CodelineCheckDigitData defines a check digit entry in the codeline
  /// </summary>
  [StructLayoutAttribute( LayoutKind.Sequential, Pack = 1 )]
  public struct CodelineCheckDigitData
  {
    /// <summary>
    /// With Pack = 1 and the default ANSI character set, each entry is 18 bytes: 4 for the type, 4
    /// for the line, 4 for the position, 1 each for the two chars and 4 for the result.
    /// </summary>
    public CheckDigitType puCheckDigitType;
    public System.Int32 puCodelineNumber;      // line of codeline to which check digit value belongs (1, 2, or 3)
    public System.Int32 puCodelinePos;         // position in of check digit on that line (1 to 30 or 44)
    public System.Char puValueExpected;
    public System.Char puValueRead;
    public CheckDigitResult puResult;
  }
}
