/*
 * Byte codes of the serial protocol: every command goes out as CMD_NEW_CMD followed by one of the
 * other codes. CMD_OK is the reply byte that Cmd treats as success, and any other reply makes its
 * checked operations throw.
 */
namespace everdrive
{
    class CmdCode
    {
        public const byte CMD_NEW_CMD = 0xaa;
        public const byte CMD_EXIT_BOOT_LOADER = 0x45;
        public const byte CMD_OK = 10;
        public const byte CMD_ERASE = 11;
        public const byte CMD_ERASE_8 = 12;
        public const byte CMD_PROG_BLOCK = 13;
        public const byte CMD_PROG_BLOCK_8 = 14;
        public const byte CMD_DUMP_BLOCK = 15;
        public const byte CMD_DUMP_BLOCK_8 = 16;
        public const byte CMD_VERSION = 17;
        public const byte CMD_TEST_DEVICE = 18;
        public const byte CMD_SLOW_UART = 19;
        public const byte CMD_FAST_UART = 20;
        public const byte CMD_CUSTOM_UART = 21;
        public const byte CMD_SET_ADDR = 22;
    }
}
