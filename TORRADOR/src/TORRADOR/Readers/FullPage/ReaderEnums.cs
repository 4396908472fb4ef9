/*
 * Numbering shared with the native reader library for item kinds, events, reader states, warnings,
 * data formats, image formats and signals, with every value written out so a member keeps its
 * number wherever it sits. DataType names what GetData, GetDataCount, CaptureImage and the data
 * callbacks carry. DataFormat says how the bytes of a low-level data callback are laid out.
 * ReaderState is what GetState returns and SetState takes. WarningCode and ImageFormats name no
 * members, so their values exist only as casts of native integers.
 */
namespace TORRADOR.Readers.FullPage
{
    /// <summary>
    /// Kind of an item the reader delivers. The values are shared with the native library; types
    /// at or above 0x10000000 are plugin data.
    /// </summary>
    public enum DataType : int
    {
        /// <summary>
        /// Values run from 0 to 182 without gaps, so each member's value equals its position; since
        /// every number is shared with native code, a new kind belongs at the end as 183 rather
        /// than between existing members.
        /// </summary>
        CD_CODELINE_DATA = 0,
        /// <summary>
        /// Image kinds sit at 1 to 3 and 7 to 16, split by the codeline and checksum items at 4 to
        /// 6; CaptureImage's aLight parameter is typed DataType, so these members are also what it
        /// receives.
        /// </summary>
        CD_IMAGEIR = 1,
        CD_IMAGEVIS = 2,
        CD_IMAGEPHOTO = 3,
        CD_CODELINE = 4,
        CD_CHECKSUM = 5,
        CD_CHECKSUMEXTENDED = 6,
        CD_IMAGEIRREAR = 7,
        CD_IMAGEVISREAR = 8,
        CD_IMAGEVIS_OVD1 = 9,
        CD_IMAGEVIS_OVD2 = 10,
        CD_IMAGEUV = 11,
        CD_IMAGEUVREAR = 12,
        CD_IMAGECOAXVIS = 13,
        CD_IMAGECOAXIR = 14,
        CD_IMAGEBARCODE = 15,
        CD_IMAGEBARCODEREAR = 16,
        CD_SECURITYCHECK = 17,
        /// <summary>
        /// Chip items start here and are not grouped by document family: the codeline and its data
        /// at 18 and 19, signature checks 20 to 25, then photos, fingerprints and files of several
        /// families mixed.
        /// </summary>
        CD_SCDG1_CODELINE = 18,
        CD_SCDG1_CODELINE_DATA = 19,
        CD_SCSIGNEDATTRS_VALIDATE = 20,
        CD_SCSIGNATURE_VALIDATE = 21,
        CD_SCSIGNEDATTRS_VALIDATE_CARD_SECURITY_FILE = 22,
        CD_SCSIGNEDATTRS_VALIDATE_CHIP_SECURITY_FILE = 23,
        CD_SCSIGNATURE_VALIDATE_CARD_SECURITY_FILE = 24,
        CD_SCSIGNATURE_VALIDATE_CHIP_SECURITY_FILE = 25,
        CD_SCAIRBAUD = 26,
        CD_SCCHIPID = 27,
        CD_SCDG2_PHOTO = 28,
        CD_SCDG6_EDL_PHOTO = 29,
        CD_SCDG3_FINGERPRINTS = 30,
        CD_SCDG7_EDL_FINGERPRINTS = 31,
        CD_SCEF_COM_FILE = 32,
        CD_SCEF_SOD_FILE = 33,
        CD_SCEF_CVCA_FILE = 34,
        CD_SCBAC_STATUS = 35,
        CD_ACTIVE_AUTHENTICATION = 36,
        CD_SCTERMINAL_AUTHENTICATION_STATUS = 37,
        CD_SCCHIP_AUTHENTICATION_STATUS = 38,
        CD_SAC_STATUS = 39,
        CD_BACKEY_CORRECTION = 40,
        CD_SCCROSSCHECK_EFCOM_EFSOD = 41,
        CD_VALIDATE_DOC_SIGNER_CERT = 42,
        CD_PASSIVE_AUTHENTICATION = 43,
        CD_SCEF_CARD_ACCESS_FILE = 44,
        CD_EFCOM_DG_MAP = 45,
        CD_EFSOD_HASH_MAP = 46,
        CD_DOC_SIGNER_CERT = 47,
        CD_SWIPE_MSR_DATA = 48,
        CD_AAMVA_DATA = 49,
        CD_SWIPE_AAMVA_DATA = 50,
        CD_QAINFO = 51,
        CD_UHF_TAGID = 52,
        CD_UHF_MEMORY = 53,
        CD_READ_PROGRESS = 54,
        CD_INSPECTION = 55,
        CD_IMAGEPHOTODATA = 56,
        /// <summary>
        /// The EID data groups from 57 to 75 are not in data-group order: DG1, 4, 5, 6, 7, 8, 10,
        /// 11, 13, 19 and 20 come first, then DG2, 3, 9, 12, 14, 18, 21 and 17. A value therefore
        /// cannot be worked out from the group number here, as it can in the blocks from 79 on.
        /// </summary>
        CD_SCDG1_EID_DOCUMENT_TYPE = 57,
        CD_SCDG4_EID_GIVEN_NAMES = 58,
        CD_SCDG5_EID_FAMILY_NAMES = 59,
        CD_SCDG6_EID_NOM_DE_PLUME = 60,
        CD_SCDG7_EID_ACADEMIC_TITLE = 61,
        CD_SCDG8_EID_DATE_OF_BIRTH = 62,
        CD_SCDG10_EID_NATIONALITY = 63,
        CD_SCDG11_EID_SEX = 64,
        CD_SCDG13_EID_BIRTH_NAME = 65,
        CD_SCDG19_EID_RESIDENCE_PERMIT_1 = 66,
        CD_SCDG20_EID_RESIDENCE_PERMIT_2 = 67,
        CD_SCDG2_EID_ISSUING_ENTITY = 68,
        CD_SCDG3_EID_VALIDITY_PERIOD = 69,
        CD_SCDG9_EID_PLACE_OF_BIRTH = 70,
        CD_SCDG12_EID_OPTIONAL_DATA_R = 71,
        CD_SCDG14_EID_WRITTEN_SIGNATURE = 72,
        CD_SCDG18_EID_MUNICIPALITY_ID = 73,
        CD_SCDG21_EID_OPTIONAL_DATA_RW = 74,
        CD_SCDG17_EID_PLACE_OF_RESIDENCE = 75,
        CD_SCEF_CHIP_SECURITY_FILE = 76,
        CD_SCEF_CARD_SECURITY_FILE = 77,
        CD_SCDG1_EDL_DATA = 78,
        /// <summary>
        /// Three validation blocks use value = base + group number: DG1 to DG16 with base 78 (79 to
        /// 94), EID DG1 to DG22 with base 94 (95 to 116), and EDL DG1 to DG14 with base 116 (117 to
        /// 130); for example, EID DG5 is 94 + 5 = 99.
        /// </summary>
        CD_SCDG1_VALIDATE = 79,
        CD_SCDG2_VALIDATE = 80,
        CD_SCDG3_VALIDATE = 81,
        CD_SCDG4_VALIDATE = 82,
        CD_SCDG5_VALIDATE = 83,
        CD_SCDG6_VALIDATE = 84,
        CD_SCDG7_VALIDATE = 85,
        CD_SCDG8_VALIDATE = 86,
        CD_SCDG9_VALIDATE = 87,
        CD_SCDG10_VALIDATE = 88,
        CD_SCDG11_VALIDATE = 89,
        CD_SCDG12_VALIDATE = 90,
        CD_SCDG13_VALIDATE = 91,
        CD_SCDG14_VALIDATE = 92,
        CD_SCDG15_VALIDATE = 93,
        CD_SCDG16_VALIDATE = 94,
        CD_SCDG1_VALIDATE_EID = 95,
        CD_SCDG2_VALIDATE_EID = 96,
        CD_SCDG3_VALIDATE_EID = 97,
        CD_SCDG4_VALIDATE_EID = 98,
        CD_SCDG5_VALIDATE_EID = 99,
        CD_SCDG6_VALIDATE_EID = 100,
        CD_SCDG7_VALIDATE_EID = 101,
        CD_SCDG8_VALIDATE_EID = 102,
        CD_SCDG9_VALIDATE_EID = 103,
        CD_SCDG10_VALIDATE_EID = 104,
        CD_SCDG11_VALIDATE_EID = 105,
        CD_SCDG12_VALIDATE_EID = 106,
        CD_SCDG13_VALIDATE_EID = 107,
        CD_SCDG14_VALIDATE_EID = 108,
        CD_SCDG15_VALIDATE_EID = 109,
        CD_SCDG16_VALIDATE_EID = 110,
        CD_SCDG17_VALIDATE_EID = 111,
        CD_SCDG18_VALIDATE_EID = 112,
        CD_SCDG19_VALIDATE_EID = 113,
        CD_SCDG20_VALIDATE_EID = 114,
        CD_SCDG21_VALIDATE_EID = 115,
        CD_SCDG22_VALIDATE_EID = 116,
        CD_SCDG1_VALIDATE_EDL = 117,
        CD_SCDG2_VALIDATE_EDL = 118,
        CD_SCDG3_VALIDATE_EDL = 119,
        CD_SCDG4_VALIDATE_EDL = 120,
        CD_SCDG5_VALIDATE_EDL = 121,
        CD_SCDG6_VALIDATE_EDL = 122,
        CD_SCDG7_VALIDATE_EDL = 123,
        CD_SCDG8_VALIDATE_EDL = 124,
        CD_SCDG9_VALIDATE_EDL = 125,
        CD_SCDG10_VALIDATE_EDL = 126,
        CD_SCDG11_VALIDATE_EDL = 127,
        CD_SCDG12_VALIDATE_EDL = 128,
        CD_SCDG13_VALIDATE_EDL = 129,
        CD_SCDG14_VALIDATE_EDL = 130,
        /// <summary>
        /// Raw files follow the same rule: base 130 for DG1 to DG16 (131 to 146), 146 for EID DG1
        /// to DG22 (147 to 168) and 168 for EDL DG1 to DG14 (169 to 182), so CD_SCDG5_FILE_EID is
        /// 146 + 5 = 151.
        /// </summary>
        CD_SCDG1_FILE = 131,
        CD_SCDG2_FILE = 132,
        CD_SCDG3_FILE = 133,
        CD_SCDG4_FILE = 134,
        CD_SCDG5_FILE = 135,
        CD_SCDG6_FILE = 136,
        CD_SCDG7_FILE = 137,
        CD_SCDG8_FILE = 138,
        CD_SCDG9_FILE = 139,
        CD_SCDG10_FILE = 140,
        CD_SCDG11_FILE = 141,
        CD_SCDG12_FILE = 142,
        CD_SCDG13_FILE = 143,
        CD_SCDG14_FILE = 144,
        CD_SCDG15_FILE = 145,
        CD_SCDG16_FILE = 146,
        CD_SCDG1_FILE_EID = 147,
        CD_SCDG2_FILE_EID = 148,
        CD_SCDG3_FILE_EID = 149,
        CD_SCDG4_FILE_EID = 150,
        CD_SCDG5_FILE_EID = 151,
        CD_SCDG6_FILE_EID = 152,
        CD_SCDG7_FILE_EID = 153,
        CD_SCDG8_FILE_EID = 154,
        CD_SCDG9_FILE_EID = 155,
        CD_SCDG10_FILE_EID = 156,
        CD_SCDG11_FILE_EID = 157,
        CD_SCDG12_FILE_EID = 158,
        CD_SCDG13_FILE_EID = 159,
        CD_SCDG14_FILE_EID = 160,
        CD_SCDG15_FILE_EID = 161,
        CD_SCDG16_FILE_EID = 162,
        CD_SCDG17_FILE_EID = 163,
        CD_SCDG18_FILE_EID = 164,
        CD_SCDG19_FILE_EID = 165,
        CD_SCDG20_FILE_EID = 166,
        CD_SCDG21_FILE_EID = 167,
        CD_SCDG22_FILE_EID = 168,
        CD_SCDG1_FILE_EDL = 169,
        CD_SCDG2_FILE_EDL = 170,
        CD_SCDG3_FILE_EDL = 171,
        CD_SCDG4_FILE_EDL = 172,
        CD_SCDG5_FILE_EDL = 173,
        CD_SCDG6_FILE_EDL = 174,
        CD_SCDG7_FILE_EDL = 175,
        CD_SCDG8_FILE_EDL = 176,
        CD_SCDG9_FILE_EDL = 177,
        CD_SCDG10_FILE_EDL = 178,
        CD_SCDG11_FILE_EDL = 179,
        CD_SCDG12_FILE_EDL = 180,
        CD_SCDG13_FILE_EDL = 181,
        /// <summary>
        /// Highest named value; plugin types far above it arrive as unnamed DataType values, which
        /// ToString prints as plain numbers.
        /// </summary>
        CD_SCDG14_FILE_EDL = 182,
    }

    /// <summary>
    /// Events reported through the event callback. The native library checks its count against
    /// this enum at Initialise, so it holds no aliases.
    /// </summary>
    public enum EventCode : int
    {
        /// <summary>
        /// The only named event; any other native event value still converts to EventCode as an
        /// unnamed value.
        /// </summary>
        SETTINGS_INITIALISED = 0,
    }

    /// <summary>
    /// State of the reader as reported by Reader.GetState.
    /// </summary>
    public enum ReaderState : int
    {
        /// <summary>
        /// The values 0 to 4 cross the native boundary as plain ints, so a state outside them still
        /// converts, and code switching on a ReaderState has to cope with an unnamed value.
        /// </summary>
        READER_NOT_INITIALISED = 0,
        READER_ERRORED = 1,
        READER_TERMINATED = 2,
        READER_SUSPENDED = 3,
        READER_ENABLED = 4,
    }

    /// <summary>
    /// Warning passed to the warning callback; the values are the native ones.
    /// </summary>
    public enum WarningCode : int
    {
    }

    /// <summary>
    /// Format of an item delivered through a low-level data callback.
    /// </summary>
    public enum DataFormat : int
    {
        /// <summary>
        /// Tells a low-level data callback how to read its aDataLen bytes at aDataPtr: ASCII or
        /// Unicode text, an image, a single int, byte, boolean or float, a byte array, or a
        /// structure.
        /// </summary>
        DF_STRING_ASCII = 0,
        DF_STRING_UNICODE = 1,
        DF_IMAGE = 2,
        DF_INT = 3,
        DF_BYTE = 4,
        DF_BYTE_ARRAY = 5,
        DF_BOOLEAN = 6,
        DF_FLOAT = 7,
        DF_STRUCT = 8,
    }

    /// <summary>
    /// Image file format; the values are the native ones.
    /// </summary>
    public enum ImageFormats : int
    {
    }

    /// <summary>
    /// Sound and LED event requested through Modules.Signals.
    /// </summary>
    public enum Signal : int
    {
        /// <summary>
        /// Passed as an int to Modules.Signals, which picks the sound and LED pattern from it.
        /// </summary>
        SIGNAL_FAILURE = 0,
        SIGNAL_SUCCESS = 1,
        MRZ_SCAN = 2,
        SIGNAL_MINIMAL = 3,
    }
}
