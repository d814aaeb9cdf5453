/*
 * Status codes returned by the native calls of the reader and writer wrappers, with IXDENEX_OK as
 * zero.
 */
namespace SolviVio {
    /// <summary>
    /// The int base and explicit numbers fix each member's value, so new members need new numbers
    /// rather than a renumbering of existing ones.
    /// </summary>
    public enum ErrorCode : int {
        IXDENEX_OK = 0,
        IXDENEX_FILE_OPEN_FAILED = 1,
        IXDENEX_FILE_WRITE_FAILED = 2,
        IXDENEX_OUT_OF_MEMORY = 3,
        IXDENEX_CREATE_DATX_FAILED = 4,
        IXDENEX_OPEN_DATX_FAILED = 5,
        IXDENEX_CHANNEL_NOT_DEFINED = 6,
        IXDENEX_AUX_FILE_NOT_DEFINED = 7,
        IXDENEX_DATA_VERSION_TOO_HIGH = 8,
        IXDENEX_DATA_PARAMETER_IS_NULL = 9,
        IXDENEX_PARSING_FAILED = 10,
        IXDENEX_INDEX_OUT_OF_RANGE = 11,
        IXDENEX_PARAMETER_OUT_OF_RANGE = 12,
        IXDENEX_NO_SPECTRA = 13,
        IXDENEX_CHANNEL_HEADER_CLOSED = 14,
        IXDENEX_DATASET_FOLDER_LOCKED = 15,
        IXDENEX_PATH_TOO_LONG = 16,
        IXDENEX_DATASET_NAME_INVALID = 17,
    }
}
