// Stand-in for the maker's standard message constants (SPIStd_Constant, shared source with no namespace):
// the message numbers of standard texts. Their real numbers are not known, so these name messages that
// SPI_Msg does not have ("Undefined Msg: N").
internal static class SPIStd_Constant
{
    internal enum eStdMessage { PathNotSpecified, DirectoryNotFound, SpecifyPath }
}
