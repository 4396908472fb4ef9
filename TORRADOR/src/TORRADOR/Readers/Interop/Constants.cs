/*
 * Holds compile-time size limits shared by the interop layer. The swipe structs use some of them
 * as marshalling sizes, so changing a value there changes the byte layout the native library must
 * agree with.
 */
namespace TORRADOR.Readers.Interop
{
    internal sealed class Constants
    {
        public const int MAX_SCAN_DIRECTORY_PATH = 3000;

        public const int MAX_CODELINE_LENGTH = 200;
        public const int MAX_CODELINE_FIELD_LENGTH = 40;

        /// <summary>
        /// Used as SizeConst for the ByValTStr track and block fields in Swipe. Each such field is
        /// an inline 1024-byte ANSI buffer, which leaves room for 1023 characters plus the
        /// terminating null.
        /// </summary>
        public const int MAX_DATA_FIELD_LENGTH = 1024;
        /// <summary>
        /// Sizes the single DataField of each swipe barcode struct: 2710 bytes inline, so at most
        /// 2709 characters survive marshalling.
        /// </summary>
        public const int MAX_BARCODE_DATA_FIELD_LENGTH = 2710;

        public const int AAMVA_FILE_TYPE_LENGTH = 6;
        public const int AAMVA_IIN_LENGTH = 7;
        public const int AAMVA_MAX_BUFFER_LENGTH = 3000;
        public const int AAMVA_DATA_ID_LENGTH = 4;
        public const int AAMVA_SEX_FIELD_LENGTH = 8;

        public const int MAX_CHECKDIGITDATA_COUNT = 5;

        public const int MAX_OPTIONAL_DATA_LENGTH = 40;

        public const int MAX_LDB_NAME_LENGTH = 120;
        public const int MAX_LDB_ITEM_LIST_LENGTH = 30;
        public const int MAX_PERMISSION_FIELD_LENGTH = 100;

        public const int EIDAS_DATE_FIELD_LENGTH = 9;
        public const int EIDAS_COUNTRY_FIELD_LENGTH = 4;

        public const int EIDAS_STREET_FIELD_LENGTH = 100;
        public const int EIDAS_CITY_FIELD_LENGTH = 50;
        /// <summary>
        /// Derived from the street length, so changing EIDAS_STREET_FIELD_LENGTH moves both: 100 /
        /// 2 gives 50 for state, and 100 / 5 gives 20 for zip code.
        /// </summary>
        public const int EIDAS_STATE_FIELD_LENGTH = EIDAS_STREET_FIELD_LENGTH / 2;
        public const int EIDAS_ZIPCODE_FIELD_LENGTH = EIDAS_STREET_FIELD_LENGTH / 5;

        public const int EIDAS_MAX_TEXT_LENGTH = 200;
        public const int EIDAS_MAX_RESIDENCE_COUNT = 10;

        public const int EDL_MAX_TEXT_LENGTH = 200;
        public const int EDL_MAX_CATEGORY_TEXT_LENGTH = 10;
        public const int EDL_MAX_VEHICLE_CATEGORIES = 25;

        public const int AUTH_FIELD_LENGTH = 1000;
        public const int AUTH_MAX_DATA_ITEMS = 100;
    }
}
