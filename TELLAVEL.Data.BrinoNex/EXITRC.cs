/*
 * Names integer result codes, with zero for success and a distinct negative value for each
 * failure; the registry failures sit in their own block from -100.
 */
namespace TELLAVEL.Data.BrinoNex
{
    /// <summary>
    /// With no access modifier the enum is internal to its assembly, and its underlying type is
    /// int.
    /// </summary>
    enum EXITRC
    {
        EXIT_SUCCESS = 0,
        EXIT_UNABLE_TO_OPEN_MACHINE_CONFIG = -1,
        EXIT_UNABLE_TO_SAVE_MACHINE_CONFIG = -2,
        EXIT_UNABLE_TO_LOAD_MACHINE_CONFIG = -3,
        EXIT_PROVIDER_LEVEL_NOT_SUPPLIED = -5,
        EXIT_INCORRECT_CLR_VERSION = -10,
        EXIT_DISPLAYED_USAGE = -11,
        EXIT_UNABLE_TO_GET_ENV_VAR = -12,
        EXIT_UNABLE_TO_GET_BRINONEXDIR = -13,
        EXIT_UNABLE_TO_VERIFY_CLR = -14,
        EXIT_INVALID_BRINONEXDIR_SPECIFIED = -15,
        EXIT_UNABLE_TO_GET_ENV_VAR_SEC = -16,
        EXIT_UNABLE_TO_REMOVE_PROVIDER_FROM_GAC = -20,
        EXIT_SUPPORT_FACTORIES_FAILED = -30,
        EXIT_UNABLE_TO_LOCATE_WINDIR = -40,
        EXIT_UNABLE_TO_WRITE_TO_LOGILE = -50,

        REGISTRY_UNABLE_TO_OPEN_SUBKEY = -100,
        REGISTRY_SECURITY_EXCEPTION = -101,
        REGISTRY_UNABLE_TO_GET_VALUE = -102,
        /// <summary>
        /// The lowest value, well below every other code.
        /// </summary>
        EXIT_UNKNOWN_ERROR = -9999
    }
}
