namespace FENRETOR.CfgGen.Utils
{
    /// <summary>
    /// Process exit codes of the tool. A static class rather than an enum, so that it can also
    /// carry GetString.
    /// </summary>
    public static class ExitCode
    {
        public const int SUCCESS = 0;
        public const int MISSING_COMMAND = 1;
        public const int UNKNOWN_COMMAND = 2;
        public const int FILE_NOT_FOUND = 3;
        public const int CANNOT_GEN = 4;

        public static string GetString(int code)
        {
            switch (code)
            {
                case SUCCESS:
                    return "Success";
                case MISSING_COMMAND:
                    return "Missing command, please use '--help' for more details";
                case UNKNOWN_COMMAND:
                    return "Unknown command, please use '--help' for more details";
                case FILE_NOT_FOUND:
                    return "File not found or invalid";
                case CANNOT_GEN:
                    return "Cannot generate configure file";
                default:
                    return "Unknown exit code: " + code;
            }
        }
    }
}
